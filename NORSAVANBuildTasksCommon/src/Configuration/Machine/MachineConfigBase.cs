using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace NORSAVAN.BuildTasks.Common.Configuration.Machine
{
	/// <summary>
	/// Base for all MachineConfig Tasks
	/// </summary>
	public abstract class MachineConfigBase:TaskBase
	{
		/// <summary>
		/// Gets or sets the file.
		/// </summary>
		/// <value>The file.</value>
		[Required]
		public string MainConfigFile { get; set; }
	}
}
