USE sgdragnet
GO
-- The setup program's upgrade of sgdragnet to this schema.
