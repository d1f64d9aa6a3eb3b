-- The stored procedures of sgvaultindex: none, the servers' data layer holds the queries.
USE sgvaultindex
GO
