-- The data a new sgvaultindex starts with: its lookup values come with its schema.
USE sgvaultindex
GO
