USE sgvault
GO
-- The stored procedures of sgvault: none, the servers' data layer holds the queries.
