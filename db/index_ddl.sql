CREATE DATABASE sgvaultindex
GO
USE sgvaultindex
GO
-- sgvaultindex: the index service's database (its tables are its own).
