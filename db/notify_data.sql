-- The data a new sgnotify starts with: its lookup values come with its schema.
USE sgnotify
GO
