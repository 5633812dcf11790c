/*
 * Copies each file named in a semicolon-separated list into one destination directory under its
 * own file name, replacing any file already there. Missing sources are skipped, so the result is
 * true unless an exception reaches TaskBase.Execute, which logs it and reports false.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Build.Framework;

namespace NORSAVAN.BuildTasks.Common.IO
{
	public class CopyFiles : TaskBase
	{
		private const string _seperator = ";";

		/// <summary>
		/// Semicolon seperated list of files to be copied
		/// </summary>
		/// <value>The source files.</value>
		public string SourceFiles { get; set; }

        /// <value>The destination directory.</value>
	    [Required]
		public string DestinationDirectory { get; set; }

	    protected override bool OnExecute()
        {
            // Null or empty input only warns; nothing is copied and the task succeeds.
            if(string.IsNullOrEmpty(SourceFiles))
            {
				Log.LogWarning(Properties.Resources.SourceFilesEmptyMessage);
                return true;
            }

			// Splits on the separator's single character; empty entries are dropped.
			var sourceFiles = SourceFiles.Split(new[] { _seperator[0] }, StringSplitOptions.RemoveEmptyEntries).Select(fileName => new FileInfo(fileName)).ToArray();
            foreach (var file in sourceFiles)
            {
                CopyFile(file, GetDestinationFile(file,DestinationDirectory));
            }
	        return true;
        }

        private void CopyFile(FileInfo source, FileInfo destination)
        {
			Log.LogMessage(Properties.Resources.CopyMessage, source.FullName, destination.FullName);
            if (source.Exists)
            {
                if (destination.Exists)
                {
                    // Clearing the attributes first lets a read-only target be deleted; CopyTo
                    // without overwrite would otherwise throw.
                    destination.Attributes = FileAttributes.Normal;
                    destination.Delete();
                }
                source.CopyTo(destination.FullName);
            }
        }
		private static FileInfo GetDestinationFile(FileInfo source, string destinationDirectory)
		{
			// Only the file name is kept: sub\a.txt copied into out gives out\a.txt, so sources
			// with the same name overwrite each other.
			return new FileInfo(Path.Combine(destinationDirectory, source.Name));
		}
	}
}
