// Stand-in for Microsoft.Sdc.Tasks' ActiveDirectory.Group.AddUser: no Windows directory service is
// reached; the task logs what it was asked to do and succeeds.
using Microsoft.Build.Utilities;

namespace Microsoft.Sdc.Tasks.ActiveDirectory.Group
{
	public class AddUser : Task
	{
		public string UserDomain { get; set; }
		public string UserName { get; set; }
		public string[] GroupName { get; set; }
		public bool EnsureUserIsInGroup { get; set; }

		public override bool Execute()
		{
			Log.LogMessage("AddUser: user '{0}' of domain '{1}' to groups '{2}' (EnsureUserIsInGroup={3})",
				UserName, UserDomain, string.Join(";", GroupName ?? new string[0]), EnsureUserIsInGroup);
			return true;
		}
	}
}
