-- Stores the details of a certificate under its name. ImportCertificate replaces the
-- placeholders below with the certificate's values before the script runs.
DECLARE @Name nvarchar(256) = N'{0}';
DECLARE @Issuer nvarchar(1024) = N'{1}';
DECLARE @SerialNumber nvarchar(256) = N'{2}';
DECLARE @NotAfter nvarchar(64) = N'{3}';
DECLARE @Thumbprint nvarchar(64) = N'{4}';
DECLARE @Subject nvarchar(1024) = N'{5}';
DECLARE @Store nvarchar(256) = N'{6}';
DECLARE @Category nvarchar(256) = N'{7}';
DECLARE @CertificatePath nvarchar(1024) = N'{8}';

IF OBJECT_ID(N'dbo.Certificates', N'U') IS NULL
	CREATE TABLE dbo.Certificates (
		Name nvarchar(256) NOT NULL PRIMARY KEY,
		Issuer nvarchar(1024) NOT NULL,
		SerialNumber nvarchar(256) NOT NULL,
		NotAfter nvarchar(64) NOT NULL,
		Thumbprint nvarchar(64) NOT NULL,
		Subject nvarchar(1024) NOT NULL,
		Store nvarchar(256) NOT NULL,
		Category nvarchar(256) NOT NULL,
		CertificatePath nvarchar(1024) NOT NULL);

DELETE FROM dbo.Certificates WHERE Name = @Name;

INSERT INTO dbo.Certificates (Name, Issuer, SerialNumber, NotAfter, Thumbprint, Subject, Store, Category, CertificatePath)
VALUES (@Name, @Issuer, @SerialNumber, @NotAfter, @Thumbprint, @Subject, @Store, @Category, @CertificatePath);
