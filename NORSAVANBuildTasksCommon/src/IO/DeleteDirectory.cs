/*
 * Deletes a directory tree if it exists. Each file's attributes are reset before it is deleted, so
 * read-only files do not block removal.
 */
using System.IO;
using Microsoft.Build.Framework;

namespace NORSAVAN.BuildTasks.Common.IO
{
	public class DeleteDirectory : TaskBase
	{
		[Required]
		public string Directory { get; set; }

		protected override bool OnExecute()
		{
			DirectoryInfo directoryInfo = new DirectoryInfo(Directory);
			if (directoryInfo.Exists)
			{
				DeleteFiles(directoryInfo);
				// Re-reads the directory's state after its files are gone, before the recursive
				// delete.
				directoryInfo.Refresh();
				directoryInfo.Delete(true);
			}
			return true;
		}

		private static void DeleteFiles(DirectoryInfo directory)
		{
			foreach (FileInfo fileInfo in directory.GetFiles("*.*", SearchOption.AllDirectories))
			{
				fileInfo.Attributes = FileAttributes.Normal;
				fileInfo.Delete();
			}
		}
	}
}
