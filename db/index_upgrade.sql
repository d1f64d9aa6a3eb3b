-- The setup program's upgrade of sgvaultindex to this schema.
USE sgvaultindex
GO
