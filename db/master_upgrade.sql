-- The setup program's upgrade of sgmaster to this schema.
USE sgmaster
GO
