-- The stored procedures of sgvault: none, the servers' data layer holds the queries.
USE sgvault
GO
