/*
 * Checks the XML update tasks against scratch files. Each test writes a small document into the
 * folder TaskTest provides, runs a task wired to the test engine, and then reads the file back or
 * checks the errors the engine kept.
 */
using System.IO;
using NORSAVAN.BuildTasks.Common.Xml;
using Xunit;

namespace BuildTasks.Tests
{
	public class XmlTests : TaskTest
	{
		[Fact]
		public void UpdateElementText_ReplacesTheContentOfTheFirstMatch()
		{
			// The first e holds text and a child element, and the expected result shows both
			// replaced by the new text while the second e is untouched.
			var file = Write("a.xml", "<r><e>old<c/></e><e>keep</e></r>");
			Assert.True(Task(new UpdateElementText { File = file, XPath = "/r/e", Text = "new" }).Execute());
			Assert.Equal("<r><e>new</e><e>keep</e></r>", System.Xml.Linq.XDocument.Load(file).ToString(System.Xml.Linq.SaveOptions.DisableFormatting));
		}

		[Fact]
		public void UpdateAttributeValue_SetsTheAttribute()
		{
			var file = Write("a.xml", "<r><e k='1'/></r>");
			Assert.True(Task(new UpdateAttributeValue { File = file, XPath = "/r/e", Key = "k", Value = "2" }).Execute());
			Assert.Contains("<e k=\"2\" />", File.ReadAllText(file));
		}

		[Fact]
		public void XmlTasks_FailOnMissingNodeOrFile()
		{
			var file = Write("a.xml", "<r k='1'/>");
			Assert.False(Task(new UpdateElementText { File = file, XPath = "/none", Text = "x" }).Execute());
			// The XPath selects an attribute rather than an element, and the task is expected to
			// fail on it.
			Assert.False(Task(new UpdateAttributeValue { File = file, XPath = "/r/@k", Key = "k", Value = "2" }).Execute());
			Assert.False(Task(new NodeExists { File = Path.Combine(Dir, "none.xml"), XPath = "/r" }).Execute());
			// Each failing task logs exactly one error into this test's own engine, so all three
			// add up to 3.
			Assert.Equal(3, Engine.Errors.Count);
			Assert.Equal("There is no node that matches the the xpath /none", Engine.Errors[0]);
		}

		[Fact]
		public void NodeExists_TellsWhetherTheNodeIsThere()
		{
			var file = Write("a.xml", "<r><e/></r>");
			var task = Task(new NodeExists { File = file, XPath = "/r/e" });
			Assert.True(task.Execute());
			Assert.True(task.Exists);
			// A missing node still counts as a successful run; only Exists reports the answer.
			task = Task(new NodeExists { File = file, XPath = "/r/f" });
			Assert.True(task.Execute());
			Assert.False(task.Exists);
		}
	}
}
