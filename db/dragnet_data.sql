-- The data a new sgdragnet starts with: its lookup values come with its schema.
USE sgdragnet
GO
