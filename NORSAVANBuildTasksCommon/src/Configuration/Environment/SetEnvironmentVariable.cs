/*
 * Sets an environment variable from the build, writing Value under Key at the scope named by
 * Target.
 */
using System;
using Microsoft.Build.Framework;

namespace NORSAVAN.BuildTasks.Common.Configuration.Environment
{
	public class SetEnvironmentVariable : TaskBase
	{
		[Required]
		public string Key { get; set; }
		public string Value { get; set; }
		public string Target { get; set; }

		protected override bool OnExecute()
		{
			// An empty Target falls back to Machine; any other text must match an
			// EnvironmentVariableTarget name, or Enum.Parse throws.
			Target = string.IsNullOrEmpty(Target) ? EnvironmentVariableTarget.Machine.ToString() : Target;
			var target = (EnvironmentVariableTarget)Enum.Parse(typeof(EnvironmentVariableTarget), Target);
			System.Environment.SetEnvironmentVariable(Key, Value, target);
			return true;
		}
	}
}
