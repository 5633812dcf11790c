-- assembly references to bring up to date
EXEC dbo.RegisterType 'Example.Schema, NORSAVAN.Common, Version=0.9.0.0, Culture=neutral, PublicKeyToken=0123456789abcdef'
SELECT 1
