// Stand-in for Microsoft.Sdc.Tasks' ActiveDirectory.User.GrantPrivilege: no Windows security
// policy is changed; the task logs what it was asked to do and succeeds.
using Microsoft.Build.Utilities;

namespace Microsoft.Sdc.Tasks.ActiveDirectory.User
{
	public class GrantPrivilege : Task
	{
		public string DomainName { get; set; }
		public string UserName { get; set; }
		public string Privilege { get; set; }

		public override bool Execute()
		{
			Log.LogMessage("GrantPrivilege: privilege '{0}' to user '{1}' of domain '{2}'", Privilege, UserName, DomainName);
			return true;
		}
	}
}
