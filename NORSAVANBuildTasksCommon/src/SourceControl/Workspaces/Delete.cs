/*
 * Deletes a source-control workspace by running the configured team server command-line tool with
 * "workspace /delete". It passes a limit of 10000 to the process runner and logs a success
 * message.
 */
using System.Net;
using NORSAVAN.BuildTasks.Common.Properties;
using Microsoft.Build.Framework;

namespace NORSAVAN.BuildTasks.Common.SourceControl.Workspaces
{
	public class Delete : TaskBase
	{
		[Required]
		public string Server { get; set; }
		public string WorkspaceName { get; set; }

		protected override bool OnExecute()
		{
			// Without a WorkspaceName, the machine's host name is used.
			WorkspaceName = string.IsNullOrEmpty(WorkspaceName) ? Dns.GetHostName() : WorkspaceName;
			var arguments = string.Format("workspace /delete {0} /s:{1} /noprompt", Create.QuoteArgument(WorkspaceName), Create.QuoteArgument(Server));
			var message = string.Format(Resources.WorkspaceSuccessfullyDeletedMessage, WorkspaceName);
			var process = new InternalProcess(Settings.Default.TeamServer, arguments);
			return process.Run(10000, Log, message);
		}
	}
}
