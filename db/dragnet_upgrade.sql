-- The setup program's upgrade of sgdragnet to this schema.
USE sgdragnet
GO
