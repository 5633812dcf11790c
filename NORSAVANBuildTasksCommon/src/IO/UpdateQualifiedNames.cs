/*
 * Rewrites SQL script files so that single-quoted assembly-qualified names carrying a
 * PublicKeyToken point to the assemblies found in AssemblyDirectories. Source and destination
 * lists are paired by position. Each source is copied line by line into a temporary file, which
 * then replaces its destination. Only the first PublicKeyToken on a line is handled, and names
 * that cannot be resolved are kept and logged as warnings.
 */
using System.IO;
using System.Linq;
using NORSAVAN.BuildTasks.Common.Properties;
using Microsoft.Build.Framework;

namespace NORSAVAN.BuildTasks.Common.IO
{
	public class UpdateQualifiedNames : UpdateQualifiedNameBase
	{
		private const string _publicKeyToken = "PublicKeyToken"; 

		[Required]
		public string SqlSourceFiles { get; set; }

		[Required]
		public string SqlDestinationFiles { get; set; }

		protected override bool OnExecute()
		{
			var sourceFiles = SqlSourceFiles.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries).Select(file => new FileInfo(file)).ToArray();
			var destinationFiles = SqlDestinationFiles.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries).Select(file => new FileInfo(file)).ToArray();
			// Mismatched counts fail the task before any file is touched.
			if (sourceFiles.Length != destinationFiles.Length)
			{
				Log.LogError(Resources.DestinationFilesNotMatchSourceFiles);
				return false;
			}
			for (var i = 0; i < sourceFiles.Length; i++)
			{
				Log.LogMessage(Resources.ProcessingFile, sourceFiles[i].FullName);
				UpdateSqlFile(sourceFiles[i], destinationFiles[i]);
			}
			return true;
		}

		private void UpdateSqlFile(FileInfo sourceFile, FileInfo destinationFile)
		{
			var temporaryFile = new FileInfo(Path.GetTempFileName());
			using (var writer = temporaryFile.CreateText())
			{
				using (var reader = sourceFile.OpenText())
				{
					while (!reader.EndOfStream)
						writer.WriteLine(GetProcessedLine(reader.ReadLine()));
					reader.Close();
				}
				writer.Close();
			}

			// The destination must already exist, since setting its attributes fails otherwise.
			// Clearing them lets a read-only file be deleted before the temporary file is moved
			// into its place.
			destinationFile.Attributes = FileAttributes.Normal;
			destinationFile.Delete();
			temporaryFile.MoveTo(destinationFile.FullName);
		}

		private string GetProcessedLine(string line)
		{
			if (IsLineRelevant(line))
			{
				var attributeStartsAt = line.IndexOf(_publicKeyToken);
				// Search next quote character starting form attribute position => end of attribute content
				var endOfAttributeAt = line.IndexOf("'", attributeStartsAt);
				// Search next quote character starting form attribute position backwards => start of attribute content
				var startOfAttributeAt = LeftIndexOf(line, "'", attributeStartsAt);
				if (endOfAttributeAt != -1 && startOfAttributeAt != -1)
				{
					VisualizedAssemblyName assemblyName;
					// The quoted text is split on commas, so "My.Type, MyAsm, Version=..." gives
					// the type as part 0 and the assembly name as part 1.
					var splittedLine = line.Substring(startOfAttributeAt + 1, endOfAttributeAt - startOfAttributeAt - 1).Split(',');
					if (TryGetAssembly(splittedLine[1].Trim(), out assemblyName))
					{
						Log.LogMessage(Resources.UpdatingAssemblyName, splittedLine[1]);
						var replacement = string.Format("'{0}, {1}'", splittedLine[0], assemblyName.FullName);
						// Only the quoted content is swapped; the quotes and the text on either
						// side of them are kept.
						return line.Substring(0, startOfAttributeAt) + replacement + line.Substring(endOfAttributeAt + 1);
					}
					Log.LogWarning(string.Format(Resources.CannotResolveAssemblyName, splittedLine[1]));
				}
			}
			return line;
		}

		private static bool IsLineRelevant(string line)
		{
			return line.Contains(_publicKeyToken);
		}

		/// <summary>
		/// Scans backwards from start for value and returns its index, or -1 if it is not found;
		/// the position start itself is checked first.
		/// </summary>
		private static int LeftIndexOf(string s, string value, int start)
		{
			var length = value.Length;
			for (var index = start; index >= 0;--index)
			{
				if (s.Substring(index, length).Equals(value))
					return index;
			}
			return -1;
		}
	}
}
