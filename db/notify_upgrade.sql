-- The setup program's upgrade of sgnotify to this schema.
USE sgnotify
GO
