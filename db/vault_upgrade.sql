-- The setup program's upgrade of sgvault to this schema.
USE sgvault
GO
UPDATE tblschemaversions SET schemaversion = '6.0.0'
GO
