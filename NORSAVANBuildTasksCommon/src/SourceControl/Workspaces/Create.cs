/*
 * Creates a version-control workspace by running the command set in Settings.Default.TeamServer
 * (default "tf.exe") with "workspace /new" arguments. The command gets ten seconds to finish,
 * through InternalProcess.Run.
 */
namespace NORSAVAN.BuildTasks.Common.SourceControl.Workspaces
{
    using System;
    using System.Net;
    using NORSAVAN.BuildTasks.Common.Properties;
    using Microsoft.Build.Framework;

    public class Create : TaskBase
    {
        #region Properties

        [Required]
        public string Server { get; set; }

        public string WorkspaceName { get; set; }

        #endregion Properties

        protected override bool OnExecute()
        {
            var localHostName = Dns.GetHostName();
            // An empty WorkspaceName falls back to this host's DNS name, and that value is written
            // back to the property.
            this.WorkspaceName = string.IsNullOrEmpty(this.WorkspaceName) ? localHostName : this.WorkspaceName;
            var arguments = string.Format("workspace /new {2} /computer:{0} /s:{1} /noprompt", QuoteArgument(localHostName), QuoteArgument(this.Server), QuoteArgument(this.WorkspaceName));
            var workspaceCreatedMessage = string.Format(Resources.WorkspaceSuccessfullyCreatedMessage, this.WorkspaceName);
            var process = new InternalProcess(Settings.Default.TeamServer, arguments);
            return process.Run(10000, base.Log, workspaceCreatedMessage);
        }

        /// <summary>
        /// Removes embedded quotes and trailing backslashes, then wraps the value in quotes; e.g.
        /// C:\dir\ becomes "C:\dir", so no backslash sits before the closing quote, and null
        /// becomes "".
        /// </summary>
        internal static string QuoteArgument(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty).TrimEnd('\\') + "\"";
        }
    }
}
