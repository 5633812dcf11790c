/*
 * Removes a named user account from a directory container through System.DirectoryServices. It
 * finds the user among the container's children, removes it and then logs a resource message.
 */
using System;
using System.DirectoryServices;
using NORSAVAN.BuildTasks.Common.Properties;
using Microsoft.Build.Utilities;

namespace NORSAVAN.BuildTasks.Common.ActiveDirectory.User
{
	public class Delete : Task
	{
		public Delete()
		{
			// Defaults to the local machine's WinNT container, so only UserName is needed to
			// delete a local account.
			DirectoryPath = "WinNT://" + Environment.MachineName;
		}

		public string DirectoryPath { get; set; }
		public string UserName { get; set; }

		public override bool Execute()
		{
			using var directoryEntry = new DirectoryEntry(DirectoryPath);
			var entries = directoryEntry.Children;
			using var child = entries.Find(UserName);
			entries.Remove(child);
			Log.LogMessage(Resources.UserSuccessfullyDeleted);
			return true;
		}
	}
}
