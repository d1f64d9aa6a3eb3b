-- The stored procedures of sgmaster that the setup program calls.
USE sgmaster
GO
CREATE OR REPLACE PROCEDURE spchangepassword(userid int, password varchar)
LANGUAGE sql AS $$ UPDATE users SET password = $2 WHERE users.userid = $1 $$
GO
