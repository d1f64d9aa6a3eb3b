USE sgvaultindex
GO
-- The setup program's upgrade of sgvaultindex to this schema.
