-- The stored procedures of sgnotify: none, the servers' data layer holds the queries.
USE sgnotify
GO
