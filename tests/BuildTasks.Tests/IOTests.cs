/*
 * Exercises the file tasks and the assembly-name rewriting tasks on files made in the test
 * directory. File lists are passed as semicolon-joined strings that mix in empty items, missing
 * paths and trailing separators, to show the tasks skip them and still succeed. Results are
 * checked on disk and in the engine's warnings and errors. The rewriting tests point at
 * AssemblyDirectory, where NORSAVAN.Common.dll is found, so that stale names resolve to the
 * assembly actually built.
 */
using System.IO;
using System.Linq;
using NORSAVAN.BuildTasks.Common.BizTalk;
using NORSAVAN.BuildTasks.Common.IO;
using Xunit;

namespace BuildTasks.Tests
{
	public class IOTests : TaskTest
	{
		[Fact]
		public void CopyFiles_ReplacesReadOnlyDestinationAndSkipsMissingSource()
		{
			var a = Write("src/a.txt", "new a");
			var b = Write("src/b.txt", "b");
			var old = Write("dst/a.txt", "old a");
			// A read-only destination must still be overwritten; the assertion reads it back
			// through the same path.
			File.SetAttributes(old, FileAttributes.ReadOnly);

			// The list "a;;b;none.txt;" holds an empty item, a file that does not exist and a
			// trailing separator. The copy still succeeds, with a and b copied and nothing made
			// for none.txt.
			Assert.True(Task(new CopyFiles { SourceFiles = a + ";;" + b + ";" + Path.Combine(Dir, "none.txt") + ";", DestinationDirectory = Path.Combine(Dir, "dst") }).Execute());

			Assert.Equal("new a", File.ReadAllText(old));
			Assert.Equal("b", File.ReadAllText(Path.Combine(Dir, "dst", "b.txt")));
			Assert.False(File.Exists(Path.Combine(Dir, "dst", "none.txt")));
		}

		[Fact]
		public void CopyFiles_WarnsOnEmptyList()
		{
			Assert.True(Task(new CopyFiles { SourceFiles = "", DestinationDirectory = Dir }).Execute());
			// An empty list is only a warning, and Execute still returns true.
			Assert.Equal(new[] { "SourceFiles is empty!" }, Engine.Warnings);
		}

		[Fact]
		public void DeleteDirectory_RemovesTreeWithReadOnlyFiles()
		{
			// A read-only file two levels down must not stop the whole tree from being removed.
			File.SetAttributes(Write("tree/sub/x.txt", "x"), FileAttributes.ReadOnly);
			Assert.True(Task(new DeleteDirectory { Directory = Path.Combine(Dir, "tree") }).Execute());
			Assert.False(Directory.Exists(Path.Combine(Dir, "tree")));
		}

		[Fact]
		public void GenerateFile_ReplacesEveryOccurrence()
		{
			var source = Write("t.txt", "Hello @N@ and @N@");
			// The destination starts with a longer text. Afterwards it must be exactly "Hello you
			// and you", with every @N@ replaced and no tail of the old text left.
			var destination = Write("out.txt", "an older and much longer text");
			Assert.True(Task(new GenerateFile { SourceFileName = source, DestinationFileName = destination, Search = "@N@", Replace = "you" }).Execute());
			Assert.Equal("Hello you and you", File.ReadAllText(destination));
		}

		[Fact]
		public void RenameDelete_ReportsTheOriginalNamesOfDeletedFiles()
		{
			var a = Write("a.txt", "a");
			var task = Task(new RenameDelete { FileNames = a + ";;" + Path.Combine(Dir, "missing.txt") + ";" });
			Assert.True(task.Execute());
			// Only a is reported, with its own path; the missing file adds nothing. An empty Dir
			// afterwards shows no file is left behind under any name.
			Assert.Equal(a, task.DeletedFiles);
			Assert.Empty(Directory.GetFiles(Dir));
		}

		[Fact]
		public void ReportAssemblies_ListsLoadableAssembliesWithTheirHash()
		{
			var dir = Path.Combine(Dir, "asm");
			Directory.CreateDirectory(dir);
			File.Copy(Path.Combine(AssemblyDirectory, "NORSAVAN.Common.dll"), Path.Combine(dir, "NORSAVAN.Common.dll"));
			// An unloadable .dll in a subfolder and a .txt file are added beside the one real
			// assembly.
			Write("asm/sub/broken.dll", "not an assembly");
			Write("asm/notes.txt", "text");
			var report = Path.Combine(Dir, "report.csv");

			Assert.True(Task(new ReportAssemblies { AssemblyDirectories = dir + ";", ReportFile = report }).Execute());

			var lines = File.ReadAllLines(report);
			// Exactly two lines come out, the header and the loadable assembly, so neither extra
			// file appears in the report.
			Assert.Equal(2, lines.Length);
			Assert.Equal("Name;File;Hash;", lines[0]);
			Assert.StartsWith("NORSAVAN.Common, Version=", lines[1]);
			Assert.Contains(";NORSAVAN.Common.dll;", lines[1]);
		}

		[Fact]
		public void UpdateQualifiedNames_RewritesResolvableNamesAndWarnsOnOthers()
		{
			// Three lines test three cases: a name NORSAVAN.Common can resolve, a name whose
			// assembly is unknown, and a line with no name at all.
			var source = Write("in.sql", "x 'A.Type, NORSAVAN.Common, Version=0.1.0.0, Culture=neutral, PublicKeyToken=abc' y\n'B.Type, Unknown, PublicKeyToken=abc'\nplain\n");
			var destination = Write("out.sql", "");

			Assert.True(Task(new UpdateQualifiedNames { AssemblyDirectories = AssemblyDirectory + ";", SqlSourceFiles = source + ";", SqlDestinationFiles = destination }).Execute());

			var lines = File.ReadAllLines(destination);
			// Only the resolvable name is rewritten, to the full name of the built assembly. The
			// unknown one stays as written and causes the single warning, and the plain line
			// passes through.
			Assert.Equal("x 'A.Type, " + typeof(NORSAVAN.Common.Extensions.XmlExtensions).Assembly.FullName + "' y", lines[0]);
			Assert.Equal("'B.Type, Unknown, PublicKeyToken=abc'", lines[1]);
			Assert.Equal("plain", lines[2]);
			Assert.Single(Engine.Warnings);
		}

		[Fact]
		public void UpdateQualifiedNames_FailsWhenTheListsDoNotMatch()
		{
			Assert.False(Task(new UpdateQualifiedNames { AssemblyDirectories = Dir, SqlSourceFiles = "a.sql;b.sql", SqlDestinationFiles = "a.sql" }).Execute());
			// Two sources against one destination fail before any work, with exactly this error.
			Assert.Equal(new[] { "Count of DestinationFiles doesn't match the count of SourceFiles!" }, Engine.Errors);
		}

		[Fact]
		public void UpdateBindings_RewritesModulesPortsAndTypes()
		{
			const string old = "NORSAVAN.Common, Version=0.1.0.0, Culture=neutral, PublicKeyToken=abc";
			// The bindings hold a ModuleRef with the old version, a named and a nameless SendPort,
			// a Schema type in the old assembly, and a pipeline in an unknown assembly, which must
			// survive unchanged.
			var source = Write("bindings.xml",
				"<BindingInfo><ModuleRef Name='NORSAVAN.Common' Version='0.1.0.0' FullName='" + old + "'/>" +
				"<SendPort Name='NORSAVAN.Common_0.1.0.0_NORSAVAN.Common_Port_abc'/><SendPort/>" +
				"<Schema AssemblyQualifiedName='S.T, " + old + "'/><SendPipeline FullyQualifiedName='P.Q, Unknown'/></BindingInfo>");
			var destination = Path.Combine(Dir, "new.xml");

			Assert.True(Task(new UpdateBindings { AssemblyDirectories = AssemblyDirectory, SourceBindingsFile = source, DestinationBindingsFile = destination }).Execute());

			var name = typeof(NORSAVAN.Common.Extensions.XmlExtensions).Assembly.GetName();
			var doc = new System.Xml.XmlDocument();
			doc.Load(destination);
			var module = (System.Xml.XmlElement)doc.SelectSingleNode("//ModuleRef");
			Assert.Equal(name.FullName, module.GetAttribute("FullName"));
			Assert.Equal(name.Version.ToString(), module.GetAttribute("Version"));
			// The ModuleRef gets the built assembly's FullName and Version and is given no
			// separate Culture attribute.
			Assert.False(module.HasAttribute("Culture"));
			// The port name carries the built version, and its trailing "abc" becomes "null". The
			// nameless SendPort does not stop the task.
			Assert.Equal("NORSAVAN.Common_" + name.Version + "_NORSAVAN.Common_Port_null", ((System.Xml.XmlElement)doc.SelectSingleNode("//SendPort")).GetAttribute("Name"));
			Assert.Equal("S.T, " + name.FullName, ((System.Xml.XmlElement)doc.SelectSingleNode("//Schema")).GetAttribute("AssemblyQualifiedName"));
			Assert.Equal("P.Q, Unknown", ((System.Xml.XmlElement)doc.SelectSingleNode("//SendPipeline")).GetAttribute("FullyQualifiedName"));
			// The result goes to DestinationBindingsFile, and the source keeps its old name.
			Assert.Contains(old, File.ReadAllText(source));
		}
	}
}
