/*
 * Uninstalls each assembly in a semicolon-separated list from the global assembly cache through
 * Publish.GacRemove, logging one message per removed assembly.
 */
namespace NORSAVAN.BuildTasks.Common.Tools
{
    using NORSAVAN.BuildTasks.Common.Properties;
    using Microsoft.Build.Framework;
    using System;
    using System.EnterpriseServices.Internal;

    public class RemoveAssemblyFromGac : TaskBase
    {
        private string _AssemblyPathes;
        private bool _ContinueOnError;

        [Required]
        public string AssemblyPathes
        {
            get
            {
                return this._AssemblyPathes;
            }
            set
            {
                this._AssemblyPathes = value;
            }
        }

        public bool ContinueOnError
        {
            get
            {
                return this._ContinueOnError;
            }
            set
            {
                this._ContinueOnError = value;
            }
        }

        protected override bool OnExecute()
        {
            Publish publish = new Publish();
            // A trailing or doubled ';' produces empty entries, which are passed to GacRemove like
            // any other.
            string[] assemblyPathArray = this.AssemblyPathes.Split(new char[] { ';' });
            int index = 0;
            while (index < assemblyPathArray.Length)
            {
                string assemblyFile = assemblyPathArray[index];
                try
                {
                    publish.GacRemove(assemblyFile);
                    // The resource text is formatted with the file name as argument 0 and the full
                    // given path as argument 1.
                    base.Log.LogMessage(string.Format(Resources.AssemblyUninstalledMessage, System.IO.Path.GetFileName(assemblyFile), assemblyFile));
                }
                catch (Exception ex)
                {
                    // Without ContinueOnError, the exception propagates and the remaining entries
                    // are not attempted. With it, the failure becomes a warning and the loop moves
                    // on, so the task still returns true.
                    if (!this.ContinueOnError)
                    {
                        throw;
                    }
                    base.Log.LogWarningFromException(ex);
                }
                index++;
            }
            return true;
        }
    }
}
