CREATE TABLE dbo.$(Table) (Id int NOT NULL, Name nvarchar(64) NULL)
