/*
 * Installs each assembly listed in the semicolon-separated AssemblyPathes into the global assembly
 * cache through the EnterpriseServices Publish helper, logging each success.
 */
using System;
using System.EnterpriseServices.Internal;
using System.IO;
using NORSAVAN.BuildTasks.Common.Properties;
using Microsoft.Build.Framework;

namespace NORSAVAN.BuildTasks.Common.Tools
{
	public class AddAssemblyToGac : TaskBase
	{
		[Required]
		public string AssemblyPathes { get; set; }
		public bool ContinueOnError { get; set; }

		protected override bool OnExecute()
		{
			var publisher = new Publish();
			var pathes = AssemblyPathes.Split(';');
			foreach (var path in pathes)
			{
				try
				{
					publisher.GacInstall(path);
					Log.LogMessage(string.Format(Resources.AssemblyInstalledMessage, Path.GetFileName(path), path));
				}
				catch (Exception e)
				{
					// With ContinueOnError, a failing path only logs a warning and the remaining
					// paths are still installed; otherwise the exception ends the task.
					if (ContinueOnError)
						Log.LogWarningFromException(e);
					else
						throw;
				}
			}
			return true;
		}
	}
}
