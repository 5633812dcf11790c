/*
 * Copies files from the Global Assembly Cache folder (WINDIR\assembly) into BackupDirectory for
 * each semicolon-separated search pattern in Assemblies. Each copy gets a GUID prefix, so files
 * with the same name from different GAC subfolders do not collide. A missing WINDIR, a missing GAC
 * folder or an empty Assemblies value stops the task with false.
 */
namespace NORSAVAN.BuildTasks.Common.Tools
{
    using System;
    using System.IO;

    using NORSAVAN.BuildTasks.Common.Properties;

    using Microsoft.Build.Framework;

    public class BackupAssembly : TaskBase
    {
        private const string _assemblyDirectoryName = "assembly";

        private const string _newFileTemplate = "{0}_{1}";

        private const string _windowsDirectoryVariable = "WINDIR";

        public string Assemblies { get; set; }

        [Required]
        public string BackupDirectory { get; set; }

        protected override bool OnExecute()
        {
            // Reads the machine-level environment variable, not the one in this process's
            // environment.
            var windowsDirectory = Environment.GetEnvironmentVariable(_windowsDirectoryVariable, EnvironmentVariableTarget.Machine);
            if (string.IsNullOrEmpty(windowsDirectory))
            {
                base.Log.LogError(Resources.WindowsDirectoryEmptyMessage);
                return false;
            }

            var gac = new DirectoryInfo(Path.Combine(windowsDirectory, _assemblyDirectoryName));
            if (!gac.Exists)
            {
                base.Log.LogError(Resources.GlobalAssemblyCacheDoesNotExistsMessage);
                return false;
            }

            if (string.IsNullOrEmpty(this.Assemblies))
            {
                // An empty Assemblies value logs only a warning but still returns false, which
                // fails the task.
                base.Log.LogWarning(Resources.AssembliesEmptyMessage);
                return false;
            }

            if (!Directory.Exists(this.BackupDirectory))
            {
                Directory.CreateDirectory(this.BackupDirectory);
            }

            var allAssemblies = this.Assemblies.Split(';');
            foreach (var assembly in allAssemblies)
            {
                base.Log.LogMessage(string.Format(Resources.PrepareAssemblyBackupMessage, assembly));
                // Each entry is used as a GetFiles search pattern, so wildcards such as My*.dll
                // match, and searching all subdirectories finds every version folder.
                var assemblies = gac.GetFiles(assembly, SearchOption.AllDirectories);
                foreach (var file in assemblies)
                {
                    // For example, MyAsm.dll is copied as "<guid>_MyAsm.dll".
                    var fileName = string.Format(_newFileTemplate, Guid.NewGuid(), file.Name);
                    var backupFile = Path.Combine(this.BackupDirectory, fileName);
                    base.Log.LogMessage(string.Format(Resources.StartCopyAssemblyMessage, file.FullName, backupFile));
                    // CopyTo without overwrite throws if the target already exists, and the GUID
                    // prefix keeps target names unique.
                    file.CopyTo(backupFile);
                    base.Log.LogMessage(
                        string.Format(Resources.SuccessfullyCopiedAssemblyMessage, file.FullName, backupFile));
                }
            }
            return true;
        }
    }
}
