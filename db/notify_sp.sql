USE sgnotify
GO
-- The stored procedures of sgnotify: none, the servers' data layer holds the queries.
