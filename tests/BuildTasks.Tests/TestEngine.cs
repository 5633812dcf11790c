using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.Build.Framework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BuildTasks.Tests
{
	/// <summary>
	/// Build engine that keeps what the tasks log.
	/// </summary>
	public class TestEngine : IBuildEngine
	{
		public readonly List<string> Messages = new List<string>();
		public readonly List<string> Warnings = new List<string>();
		public readonly List<string> Errors = new List<string>();

		public void LogErrorEvent(BuildErrorEventArgs e) { Errors.Add(e.Message); }
		public void LogWarningEvent(BuildWarningEventArgs e) { Warnings.Add(e.Message); }
		public void LogMessageEvent(BuildMessageEventArgs e) { Messages.Add(e.Message); }
		public void LogCustomEvent(CustomBuildEventArgs e) { Messages.Add(e.Message); }
		public bool BuildProjectFile(string projectFileName, string[] targetNames, IDictionary globalProperties, IDictionary targetOutputs) { throw new NotSupportedException(); }
		public bool ContinueOnError { get { return false; } }
		public int LineNumberOfTaskNode { get { return 0; } }
		public int ColumnNumberOfTaskNode { get { return 0; } }
		public string ProjectFileOfTaskNode { get; set; }
	}

	/// <summary>
	/// A scratch folder for one test, also the current folder while the test runs; removed after it.
	/// </summary>
	public abstract class TaskTest : IDisposable
	{
		private readonly string _oldDirectory = Environment.CurrentDirectory;
		private readonly string _oldPath = Environment.GetEnvironmentVariable("PATH");
		protected readonly string Dir = Path.Combine(Path.GetTempPath(), "bt-" + Guid.NewGuid().ToString("N"));
		protected readonly TestEngine Engine = new TestEngine();

		protected TaskTest()
		{
			Directory.CreateDirectory(Dir);
			Environment.CurrentDirectory = Dir;
			Engine.ProjectFileOfTaskNode = Path.Combine(Dir, "build.proj");
		}

		public void Dispose()
		{
			Environment.CurrentDirectory = _oldDirectory;
			Environment.SetEnvironmentVariable("PATH", _oldPath);
			Directory.Delete(Dir, true);
		}

		protected string Write(string name, string content)
		{
			var path = Path.Combine(Dir, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, content);
			return path;
		}

		/// <summary>
		/// Puts a program of that name first on PATH; it appends its arguments to name.args and
		/// exits with exitCode.
		/// </summary>
		protected string FakeProgram(string name, int exitCode = 0)
		{
			var bin = Path.Combine(Dir, "bin");
			var log = Path.Combine(Dir, name + ".args");
			var script = Write(Path.Combine("bin", name), "#!/bin/sh\necho \"$*\" >> '" + log + "'\nexit " + exitCode + "\n");
			var chmod = System.Diagnostics.Process.Start("chmod", "+x '" + script + "'");
			chmod.WaitForExit();
			Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + _oldPath);
			return log;
		}

		/// <summary>
		/// The test's output folder, which also holds NORSAVAN.Common.dll.
		/// </summary>
		protected static string AssemblyDirectory
		{
			get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'); }
		}

		protected T Task<T>(T task) where T : Microsoft.Build.Utilities.Task
		{
			task.BuildEngine = Engine;
			return task;
		}
	}
}
