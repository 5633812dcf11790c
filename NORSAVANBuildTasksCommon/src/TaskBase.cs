using NORSAVAN.Common;
using Microsoft.Build.Utilities;

namespace NORSAVAN.BuildTasks.Common
{
	/// <summary>
	/// An abstract class which abstracts some tasks 
	/// to simplify implementing a task
	/// </summary>
	public abstract class TaskBase:Task
	{
		/// <summary>
		/// Callback of a subclass
		/// </summary>
		protected abstract bool OnExecute();

		/// <summary>
		/// Executes the specific task
		/// </summary>
		/// <exception cref="System.Exception">System.Exception</exception>
		public sealed override bool Execute()
		{
			// Any exception from a subclass is logged as an MSBuild error with its message and
			// stack trace. The task then reports failure instead of throwing to MSBuild.
			try
			{
				return OnExecute();
			}
			catch (System.Exception exception)
			{
				Log.LogError(string.Format(Properties.Resources.ErrorMessage,exception.Message,exception.StackTrace));
				return false;
			}
		}
	}
}
