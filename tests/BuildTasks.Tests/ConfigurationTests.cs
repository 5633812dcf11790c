/*
 * Runs the configuration tasks against small XML files written into the test directory, then reads
 * each file back from disk and checks it with XPath, together with the errors and messages the
 * engine logged. Several tests run the same task twice with one key and a new value, to show that
 * the second run updates the existing entry instead of adding another. The connection-string test
 * also pins the file's write time, to show that a run which changes nothing leaves the file
 * unsaved.
 */
using System;
using System.IO;
using System.Xml;
using NORSAVAN.BuildTasks.Common.Configuration;
using NORSAVAN.BuildTasks.Common.Configuration.Environment;
using NORSAVAN.BuildTasks.Common.Configuration.Machine;
using NORSAVAN.BuildTasks.Common.Tools;
using Xunit;

namespace BuildTasks.Tests
{
	public class ConfigurationTests : TaskTest
	{
		/// <summary>
		/// A machine-config shaped document with one connection string, Old, whose value is x.
		/// Starting from it lets one test reach both the add path (New) and the update path (Old).
		/// </summary>
		private const string Config = "<configuration><connectionStrings><add name='Old' connectionString='x' /></connectionStrings></configuration>";
		/// <summary>
		/// qualifyAssembly entries written by AddQualifiedAssemblyName are expected in this
		/// namespace. XPath matches unprefixed names only against elements that have no namespace,
		/// so the query binds it to the prefix b.
		/// </summary>
		private const string Binding = "urn:schemas-microsoft-com:asm.v1";

		/// <summary>
		/// Reads the file fresh each time, so the assertions see what the task saved and not
		/// anything it still holds in memory.
		/// </summary>
		private static XmlDocument Load(string path)
		{
			var document = new XmlDocument();
			document.Load(path);
			return document;
		}

		[Fact]
		public void AddQualifiedAssemblyName_AddsOnceInTheBindingNamespaceAndUpdates()
		{
			var file = Write("app.config", "<configuration />");
			Assert.True(Task(new AddQualifiedAssemblyName { ConfigFile = file, PartialName = "A", FullName = "A, Version=1.0.0.0" }).Execute());
			Assert.True(Task(new AddQualifiedAssemblyName { ConfigFile = file, PartialName = "A", FullName = "A, Version=2.0.0.0" }).Execute());

			var ns = new XmlNamespaceManager(new NameTable());
			ns.AddNamespace("b", Binding);
			// Exactly one match, found through the b prefix, shows two things: the second run
			// replaced the first entry instead of adding a new one, and the entry sits in the
			// binding namespace.
			var nodes = Load(file).SelectNodes("/configuration/runtime/b:assemblyBinding/b:qualifyAssembly", ns);
			Assert.Equal(1, nodes.Count);
			Assert.Equal("A, Version=2.0.0.0", ((XmlElement)nodes[0]).GetAttribute("fullName"));
		}

		[Fact]
		public void AddQualifyAssembly_CreatesThePathAndUpdatesTheEntry()
		{
			var file = Write("app.config", "<configuration />");
			Assert.True(Task(new AddQualifyAssembly { FileName = file, PartialName = "A", FullName = "A, Version=1.0.0.0" }).Execute());
			Assert.True(Task(new AddQualifyAssembly { FileName = file, PartialName = "A", FullName = "A, Version=2.0.0.0" }).Execute());

			// Unlike the query above, this path has no namespace, so AddQualifyAssembly's elements
			// are expected without one. Starting from a bare configuration makes the task create
			// runtime/assemblyBinding itself.
			var nodes = Load(file).SelectNodes("/configuration/runtime/assemblyBinding/qualifyAssembly[@partialName='A']");
			Assert.Equal(1, nodes.Count);
			Assert.Equal("A, Version=2.0.0.0", ((XmlElement)nodes[0]).GetAttribute("fullName"));
		}

		[Fact]
		public void SetEnvironmentVariable_SetsAndRemovesForTheGivenTarget()
		{
			Assert.True(Task(new SetEnvironmentVariable { Key = "BT_TEST", Value = "v", Target = "Process" }).Execute());
			Assert.Equal("v", Environment.GetEnvironmentVariable("BT_TEST"));
			// The second run has no Value, and it must remove the variable. The Process target
			// keeps the change inside the test process.
			Assert.True(Task(new SetEnvironmentVariable { Key = "BT_TEST", Target = "Process" }).Execute());
			Assert.Null(Environment.GetEnvironmentVariable("BT_TEST"));
		}

		[Fact]
		public void SetEnvironmentVariable_FailsOnAnUnknownTarget()
		{
			// "process" in lower case is rejected while "Process" works in the test above, so the
			// target name is matched with case. The rejection must give exactly one logged error.
			Assert.False(Task(new SetEnvironmentVariable { Key = "BT_TEST", Value = "v", Target = "process" }).Execute());
			Assert.Single(Engine.Errors);
		}

		[Fact]
		public void AddConnectionString_AddsThenUpdatesAndSavesOnlyOnChange()
		{
			var file = Write("machine.config", Config);
			Assert.True(Task(new AddConnectionString { MainConfigFile = file, Name = "New", ConnectionString = "a" }).Execute());
			Assert.True(Task(new AddConnectionString { MainConfigFile = file, Name = "Old", ConnectionString = "b" }).Execute());
			// The update message is expected after the two runs that change the file: one adds
			// New, and one changes Old from x to b.
			Assert.Contains("Machine Config " + file + " updated", Engine.Messages);
			var document = Load(file);
			Assert.Equal("a", ((XmlElement)document.SelectSingleNode("//add[@name='New']")).GetAttribute("connectionString"));
			Assert.Equal("b", ((XmlElement)document.SelectSingleNode("//add[@name='Old']")).GetAttribute("connectionString"));

			// The write time is set to a fixed past moment. The third run repeats the same name
			// and value, so an unchanged stamp afterwards shows that a run with nothing to change
			// does not save the file.
			var stamp = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			File.SetLastWriteTimeUtc(file, stamp);
			Assert.True(Task(new AddConnectionString { MainConfigFile = file, Name = "Old", ConnectionString = "b" }).Execute());
			Assert.Equal(stamp, File.GetLastWriteTimeUtc(file));

			// This file has no connectionStrings section, so the task must create
			// /configuration/connectionStrings before it can add the entry.
			var bare = Write("app.config", "<configuration />");
			Assert.True(Task(new AddConnectionString { MainConfigFile = bare, Name = "New", ConnectionString = "a" }).Execute());
			Assert.Equal("a", ((XmlElement)Load(bare).SelectSingleNode("/configuration/connectionStrings/add[@name='New']")).GetAttribute("connectionString"));
		}

		[Fact]
		public void RemoveConnectionString_RemovesTheEntryAndFailsWithoutFile()
		{
			var file = Write("machine.config", Config);
			Assert.True(Task(new RemoveConnectionString { MainConfigFile = file, Name = "Old" }).Execute());
			Assert.Null(Load(file).SelectSingleNode("//add"));
			// Removing a name that is already gone still counts as success.
			Assert.True(Task(new RemoveConnectionString { MainConfigFile = file, Name = "Old" }).Execute());

			// A missing file makes the task fail. The single logged error must name the full path.
			Assert.False(Task(new RemoveConnectionString { MainConfigFile = Path.Combine(Dir, "none.config"), Name = "Old" }).Execute());
			Assert.Equal("File Not Found " + Path.Combine(Dir, "none.config"), Assert.Single(Engine.Errors));
		}
	}
}
