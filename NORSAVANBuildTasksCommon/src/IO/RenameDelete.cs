/*
 * Deletes a semicolon-separated list of files by first renaming each one to a GUID name in its own
 * directory and then deleting the renamed file. Only files that pass both steps are reported, by
 * their original full path, through the DeletedFiles output. Failures go through LogException, as
 * warnings when IgnoreErrors is set and as errors otherwise, and the task still returns true.
 */
namespace NORSAVAN.BuildTasks.Common.IO
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using NORSAVAN.BuildTasks.Common.Properties;
    using Microsoft.Build.Framework;

    public class RenameDelete : TaskBase
    {
        private const string _seperator = ";";

        #region Properties

        public string FileNames { get; set; }

        [Output]
        public string DeletedFiles { get; private set; }

        public bool IgnoreErrors { get; set; }

        #endregion Properties

        protected override bool OnExecute()
        {
            // With no input, nothing is deleted and DeletedFiles is never assigned.
            if (string.IsNullOrEmpty(this.FileNames))
                return true;

            // Only the first character of the separator is used, so entries are split on ';';
            // empty entries are dropped.
            var files =
                this.FileNames.Split(new[] { _seperator[0] }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(fileName => new FileInfo(fileName));

            var deletedFiles = new List<string>();
            foreach (var file in files)
            {
                FileInfo renamedFile;
                // A failed rename skips the delete, so a file that could not be moved stays in
                // place under its original name.
                if (this.TryRenameFile(file, out renamedFile))
                {
                    if (this.TryDeleteFile(renamedFile))
                    {
                        base.Log.LogMessage(Resources.FileDeleted, file.FullName);
                        deletedFiles.Add(file.FullName);
                    }
                }
            }
            // For example, deleting a.txt and b.txt in C:\t gives "C:\t\a.txt;C:\t\b.txt".
            this.DeletedFiles = string.Join(_seperator, deletedFiles.ToArray());
            return true;
        }

        private bool TryRenameFile(FileInfo file, out FileInfo renamedFile)
        {
            // A file that does not exist, or whose path has no directory part, is skipped without
            // logging and returns false.
            if (file.Exists && !string.IsNullOrEmpty(file.DirectoryName))
                try
                {
                    var newFileName = Path.Combine(file.DirectoryName, Guid.NewGuid().ToString());
                    // Resetting the attributes clears flags such as read-only before the move and
                    // the later delete.
                    file.Attributes = FileAttributes.Normal;
                    File.Move(file.FullName, newFileName);
                    renamedFile = new FileInfo(newFileName);
                    return true;
                }
                catch (Exception exception)
                {
                    this.LogException(exception);
                }
            renamedFile = null;
            return false;
        }

        /// <summary>
        /// Returns false without logging when the renamed file is already gone.
        /// </summary>
        private bool TryDeleteFile(FileInfo file)
        {
            if (file.Exists)
                try
                {
                    file.Delete();
                    return true;
                }
                catch (Exception exception)
                {
                    this.LogException(exception);
                }
            return false;
        }

        private void LogException(Exception exception)
        {
            if (this.IgnoreErrors)
                base.Log.LogWarningFromException(exception);
            else
                base.Log.LogErrorFromException(exception);
        }
    }
}
