-- The stored procedures of sgdragnet: none, the servers' data layer holds the queries.
USE sgdragnet
GO
