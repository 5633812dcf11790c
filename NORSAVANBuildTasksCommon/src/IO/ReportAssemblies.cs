/*
 * Writes a semicolon-separated report of every .dll and .exe under the given directories that
 * loads as an assembly. Each line holds the full assembly name, the file name and a Base64 SHA-1
 * hash. OnExecute replaces any existing report, writes the header and walks each listed directory
 * recursively. Files that fail to load are skipped without a message.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using Microsoft.Build.Framework;

namespace NORSAVAN.BuildTasks.Common.IO
{
	public class ReportAssemblies : TaskBase
	{
		private static readonly List<string> _extensions = new List<string> { ".dll" , ".exe"};
		private const string _fileFilter = "*.*";
		private const string _header = "Name;File;Hash;";
		private const string _line = "{0};{1};{2};";

		[Required]
		public string AssemblyDirectories { get; set; }

		[Required]
		public string ReportFile { get; set; }

		protected override bool OnExecute()
		{
			var fileInfo = new FileInfo(ReportFile);
			if (fileInfo.Exists)
				fileInfo.Delete();

			using (var reportStream = fileInfo.CreateText())
			{
				reportStream.WriteLine(_header);
				// AssemblyDirectories is a semicolon list; empty entries, such as one after a
				// trailing ';', are dropped.
				foreach (var directory in AssemblyDirectories.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries).Select(path => new DirectoryInfo(path)))
				{
					ReportDirectory(reportStream, directory);
				}
				reportStream.Close();
			}
			return true;
		}

		private static void ReportDirectory(StreamWriter reportStream, DirectoryInfo directory)
		{
			var files = directory.GetFiles(_fileFilter, SearchOption.AllDirectories);
			foreach (var file in files)
			{
				// The extension match is case-sensitive, so a file ending in ".DLL" is not
				// reported.
				if (!_extensions.Contains(file.Extension))
					continue;

				Assembly assembly;
				if (!TryGetAssembly(file, out assembly))
					continue;
				reportStream.WriteLine(_line, assembly.GetName().FullName, file.Name, CreateHash(file));
			}
		}

		private static bool TryGetAssembly(FileInfo file, out Assembly assembly)
		{
			try
			{
				// Any exception while loading makes the caller skip the file instead of failing
				// the task.
				assembly = Assembly.LoadFrom(file.FullName);
				return true;
			}
			catch
			{
				assembly = null;
				return false;
			}
		}

		private static string CreateHash(FileInfo file)
		{
			using (var hashMethod = SHA1.Create())
			{
				using (var stream = file.OpenRead())
				{
					return System.Convert.ToBase64String(hashMethod.ComputeHash(stream));
				}
			}
		}
	}
}
