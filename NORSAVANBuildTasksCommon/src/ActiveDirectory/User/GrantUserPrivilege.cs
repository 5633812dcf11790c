using System;
using Microsoft.Build.Framework;

namespace NORSAVAN.BuildTasks.Common.ActiveDirectory.User
{
	/// <summary>
	/// ms build task to grant privilege
	/// </summary>
	public class GrantUserPrivilege:TaskBase
	{
		/// <summary>
		/// Name of user or domain/user
		/// </summary>
		[Required]
		public string UserName { get; set; }

		/// <summary>
		/// domain name
		/// </summary>
		public string DomainName { get; set; }

		/// <summary>
		/// Privilege of user permission
		/// </summary>
		[Required]
		public string Privilege { get; set; }

		/// <summary>
		/// Callback of a subclass
		/// </summary>
		protected override bool OnExecute()
		{
			Log.LogMessage(string.Format("Granting privilege {0} to user {1}",Privilege,UserName));
			Log.LogMessage(IsDomain(DomainName).ToString());
			// The host object and build engine are passed on so the inner task logs into this
			// build. DomainName is null for a local account.
			var task = new Microsoft.Sdc.Tasks.ActiveDirectory.User.GrantPrivilege
			           	{
			           		HostObject = HostObject,
			           		BuildEngine = BuildEngine,
			           		DomainName = IsDomain(DomainName) ? DomainName : null,
			           		UserName = UserName,
			           		Privilege=Privilege
			           	};
			return task.Execute();
		}

		/// <summary>
		/// A domain counts only when it is non-empty and differs from the local machine name,
		/// compared case-insensitively. Otherwise the account is treated as a local one.
		/// </summary>
		private static bool IsDomain(string domain)
		{
			return !string.IsNullOrEmpty(domain) && 
				Environment.MachineName.ToLower()!=domain.ToLower();
		}
	}
}
