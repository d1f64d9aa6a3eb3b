CREATE DATABASE sgnotify
GO
USE sgnotify
GO
-- sgnotify: the notification service's database (its tables are its own).
