USE sgmaster
GO
-- The setup program's upgrade of sgmaster to this schema.
