using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using NORSAVAN.BuildTasks.Common.SQLServer;
using Xunit;

namespace BuildTasks.Tests
{
	public class SqlTests : TaskTest
	{
		[Fact]
		public void ExecuteCollection_HandsEachScriptWithItsVariablesToSqlExecute()
		{
			var one = Write("one.sql", "CREATE TABLE $(T) (Id int)");
			var two = Write("two.sql", "INSERT INTO $(T) VALUES ($(V))");
			var properties = Write("p.xml", "<Properties><Property Name='$(T)'>Orders</Property><Property Name='$(V)'>7</Property></Properties>");

			Assert.True(Task(new ExecuteCollection { ConnectionString = "Server=localhost", Scripts = one + ";" + two + ";", PropertyFile = properties }).Execute());

			Assert.Contains("CREATE TABLE Orders (Id int)", Engine.Messages);
			Assert.Contains("INSERT INTO Orders VALUES (7)", Engine.Messages);
			Assert.Contains("Sql.Execute on 'Server=localhost':", Engine.Messages);
		}

		[Fact]
		public void ExecuteCollection_WarnsWithoutScriptsAndStopsAtAMissingOne()
		{
			Assert.True(Task(new ExecuteCollection { ConnectionString = "c" }).Execute());
			// With no Scripts at all, the task only warns and still succeeds.
			Assert.Equal(new[] { "There were no sql scripts to be processed." }, Engine.Warnings);

			var properties = Write("p.xml", "<Properties />");
			var last = Write("last.sql", "SELECT 1");
			// The first script does not exist. The run fails with one error, and "SELECT 1" never
			// reaches the log, so the task stops before the later script.
			Assert.False(Task(new ExecuteCollection { ConnectionString = "c", Scripts = Path.Combine(Dir, "none.sql") + ";" + last, PropertyFile = properties }).Execute());
			Assert.Single(Engine.Errors);
			Assert.DoesNotContain("SELECT 1", Engine.Messages);
		}

		[Fact]
		public void ImportCertificate_RunsTheEmbeddedScriptWithTheCertificateDetails()
		{
			// A self-signed certificate for CN=import.test, made with openssl.
			var path = Path.Combine(Dir, "c.cer");
			File.WriteAllBytes(path, Convert.FromBase64String(
				"MIICCDCCAXGgAwIBAgIUKE9fbhikUBtezppmaiQ0HwKSfA8wDQYJKoZIhvcNAQELBQAwFjEUMBIGA1UEAwwLaW1wb3J0LnRlc3Qw" +
				"HhcNMjYxMjEzMTA1NjAxWhcNMzYxMjEwMTA1NjAxWjAWMRQwEgYDVQQDDAtpbXBvcnQudGVzdDCBnzANBgkqhkiG9w0BAQEFAAOB" +
				"jQAwgYkCgYEA1/BO+HYmEgMu2csffSuUQH2pHL2zkSWciw6LLutyq1AHuq4BY3B7NdSp/GuA5e9YNavHAVYNPyU61DOt0JwNvUGa" +
				"uSHyXFtGf2VmdON531G0BnDw7PgV+C+NHsXn0qL+yDNQDGr5LOB880cilGIcY2WlrzkFKRF40J+2YBTUaq0CAwEAAaNTMFEwHQYD" +
				"VR0OBBYEFH6wYt8HYaOpVsyGEijktpMOE1EHMB8GA1UdIwQYMBaAFH6wYt8HYaOpVsyGEijktpMOE1EHMA8GA1UdEwEB/wQFMAMB" +
				"Af8wDQYJKoZIhvcNAQELBQADgYEAIvAMWMDkL9QcNOwrzD5JqNfyBlv2sQyJV6sri4gF4gNaXcONCEvVhDN8NwnoLVoHY3ATUGz3" +
				"ikA3KwaVmE+RtJVf3B7y5U7kzT5yoh++Go2gRYAJdZwjjnJZC6+QJ85lO2v0Z2ySE36PqoXNY2mM4PDGXRawCv30u0Y/kqndKkM="));
			// The certificate is loaded here separately, so the thumbprint and serial number the
			// task writes into the script can be compared with it.
			var certificate = new X509Certificate2(path);

			// CertificatePath is relative, yet the script must hold the full path that was
			// written, so the task resolves the name to the file in Dir.
			Assert.True(Task(new ImportCertificate { Name = "Cert1", CertificatePath = "c.cer", ConnectionString = "c", Store = "My" }).Execute());

			var script = Engine.Messages.Find(m => m.Contains("DECLARE @Name"));
			Assert.Contains("N'Cert1'", script);
			Assert.Contains("N'" + certificate.Thumbprint + "'", script);
			Assert.Contains("N'" + certificate.SerialNumber + "'", script);
			Assert.Contains("N'CN=import.test'", script);
			// PMWS_CA is not among the task's inputs, yet the script must contain it.
			Assert.Contains("N'PMWS_CA'", script);
			Assert.Contains("N'" + path + "'", script);
			// No {n} placeholder of the embedded script may be left unfilled.
			Assert.DoesNotMatch(@"\{\d\}", script);
		}

		[Fact]
		public void UpdateAssemblyQualifiedNames_ReplacesStaleTokensInPlace()
		{
			// The name holds "n_".
			var file = Write("run_s.sql", "'T, NORSAVAN.Common, Version=1.0.0.0, Culture=neutral, PublicKeyToken=abc'\nSELECT 1\n");
			// The task rewrites the file in place, with no destination file.
			Assert.True(Task(new UpdateAssemblyQualifiedNames { SqlFileName = file, AssemblyDirectory = AssemblyDirectory }).Execute());
			// Version and Culture stay as they were, and PublicKeyToken=abc becomes null. Lines
			// come back ending in \r\n although they were written with \n.
			Assert.Equal("'T, NORSAVAN.Common, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null'\r\nSELECT 1\r\n", File.ReadAllText(file));
			// Only the SQL file is left in Dir, so the rewrite leaves no other file behind.
			Assert.Equal(new[] { "run_s.sql" }, Array.ConvertAll(Directory.GetFiles(Dir), Path.GetFileName));
		}

		[Fact]
		public void UpdateAssemblyQualifiedNames_ReportsMissingFileAndAssembly()
		{
			// A missing SQL file makes the task fail.
			Assert.False(Task(new UpdateAssemblyQualifiedNames { SqlFileName = Path.Combine(Dir, "none.sql"), AssemblyDirectory = Dir }).Execute());
			var file = Write("s.sql", "'T, Missing, Version=1.0.0.0, Culture=neutral, PublicKeyToken=abc'\n");
			// An assembly missing from the directory logs an error, yet the task still returns
			// true and leaves the file's token as it was.
			Assert.True(Task(new UpdateAssemblyQualifiedNames { SqlFileName = file, AssemblyDirectory = Dir }).Execute());
			// Two errors in all: the first from the missing file, the second from the assembly
			// that was not found.
			Assert.Equal(2, Engine.Errors.Count);
			Assert.StartsWith("UpdateAssemblyQualifiedNames: Assembly not found:", Engine.Errors[1]);
			Assert.Contains("PublicKeyToken=abc", File.ReadAllText(file));
		}
	}
}
