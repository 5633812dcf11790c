INSERT INTO dbo.$(Table) (Id, Name) VALUES (1, N'$(Owner)')
