using System;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace NORSAVAN.BuildTasks.Common.MSI
{
	/// <summary>
	/// Runs msiexec once per ';'-separated package in order and stops at the first package that
	/// fails.
	/// </summary>
	public abstract class MsiBaseTask:TaskBase
	{
		/// <summary>
		/// Gets or sets the packages.
		/// </summary>
		/// <value>The packages.</value>
		[Required]
		public string Packages { get; set; }

		private const string _command = "msiexec";
			
			protected override bool OnExecute()
			{
				Log.LogMessage(string.Format(Properties.Resources.MsiTaskStarted, GetType().FullName));
				foreach (var package in Packages.Split(';'))
				{
					var args = CreateArguments(package);
					var process=new InternalProcess(_command,args);
					// The last argument is the message logged when the run succeeds.
					if(!process.Run(1000000,Log,string.Format(Properties.Resources.MsiSuccessMessage,_command,args)))
					{
						Log.LogError(string.Format(Properties.Resources.MsiFailedMessage,_command,args));
						return false;
					}
				}
				Log.LogMessage(string.Format(Properties.Resources.MsiTaskFinished, GetType().FullName));
				return true;
			}

			/// <summary>
			/// Creates the arguments.
			/// </summary>
			/// <param name="package">The package.</param>
			protected abstract string CreateArguments(string package);
	}

	public class Install:MsiBaseTask
	{
		/// <summary>
		/// For package a.msi the arguments become /package "a.msi" /passive. The package path is
		/// quoted, so a path containing spaces stays one argument.
		/// </summary>
		private const string _arguments = "/package \"{0}\" /passive";

		/// <summary>
		/// Creates the arguments.
		/// </summary>
		/// <param name="package">The package.</param>
		protected override string CreateArguments(string package)
		{
			return string.Format(_arguments, package);
		}
	}
}
