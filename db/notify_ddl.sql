-- sgnotify: the notification service's database (its tables are its own).
CREATE DATABASE sgnotify
GO
USE sgnotify
GO
