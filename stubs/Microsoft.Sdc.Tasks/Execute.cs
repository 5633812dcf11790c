// Stand-in for Microsoft.Sdc.Tasks' Sql.Execute: no SQL Server is reached; the task logs the
// connection string and the text of the script file at Path, and succeeds.
using System.IO;
using Microsoft.Build.Utilities;

namespace Microsoft.Sdc.Tasks.Sql
{
	public class Execute : SqlTask
	{
	}

	/// <summary>
	/// Holds the work of Execute: C# does not let a class declare a member with its own name.
	/// </summary>
	public abstract class SqlTask : Task
	{
		public string ConnectionString { get; set; }
		public string Path { get; set; }

		public override bool Execute()
		{
			Log.LogMessage("Sql.Execute on '{0}':", ConnectionString);
			Log.LogMessage(File.ReadAllText(Path));
			return true;
		}
	}
}
