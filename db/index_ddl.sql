-- sgvaultindex: the index service's database (its tables are its own).
CREATE DATABASE sgvaultindex
GO
USE sgvaultindex
GO
