USE sgnotify
GO
-- The setup program's upgrade of sgnotify to this schema.
