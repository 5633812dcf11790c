using System;
using System.Diagnostics;
using Microsoft.Build.Framework;

namespace NORSAVAN.BuildTasks.Common.Tools
{
	/// <summary>
	/// ms build task to compile with visual studio
	/// </summary>
	public class CompileWithVisualStudio:TaskBase
	{
	    /// <summary>
		/// List of solutions seperated with ;
		/// </summary>
		public string Solutions { get; set; }

		/// <summary>
		/// file name executing visual studio to build solution
		/// </summary>
		[Required]
		public string VisualStuido { get; set; }

		/// <summary>
		/// debug or release
		/// </summary>
		public string BuildType { get; set; }

		/// <summary>
		/// Callback of a subclass
		/// </summary>
		protected override bool OnExecute()
		{
			if(string.IsNullOrEmpty(Solutions))
			{
				Log.LogWarning("No solution was compiled!");
				return true;
			}

			// Defaults to Release when no build type is given.
			BuildType = string.IsNullOrEmpty(BuildType) ? "Release" : BuildType;
			// Solutions are built one after another in list order. Split keeps empty entries, so a
			// trailing ';' yields an empty name that is still passed on.
			foreach (var solution in Solutions.Split(';'))
			{
				Log.LogMessage("Building -> " + solution);
				// The solution is quoted so a path with spaces stays one argument, e.g.
				// "\"C:\\src\\A.sln\" /Build Release"; the executable is passed as it is (Process
				// quotes it on Windows, and Mono does not take a quoted file name).
				using var process = CreateProcess(VisualStuido, "\"" + solution + "\" /Build " + BuildType, Environment.CurrentDirectory);
                Log.LogMessage(process.StartInfo.FileName + " " + process.StartInfo.Arguments);
				process.Start();
				// Asynchronous reading can only begin after Start. Each output line reaches the
				// build log through ProcessOutputDataReceived.
				process.BeginOutputReadLine();
				process.WaitForExit();
				// The first non-zero exit code ends the task, so later solutions are not built.
				if (process.ExitCode != 0)
				{
					Log.LogError("Failed!\r\n" + "Error Code:" + process.ExitCode);
					return false;
				}
				Log.LogMessage("Finished Building -> " + solution);
			}
			return true;
		}

        /// <summary>
        /// Creates the process.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="arguments">The arguments.</param>
        /// <param name="workingDirectory">The working directory.</param>
        private Process CreateProcess(string command, string arguments, string workingDirectory)
		{
			// UseShellExecute must be false for standard output to be redirected. The process runs
			// without a visible window.
			var process = new Process
				{
					StartInfo =
						{
							FileName = command,
							Arguments = arguments,
							WorkingDirectory = workingDirectory,
							WindowStyle = ProcessWindowStyle.Hidden,
							CreateNoWindow = true,
							UseShellExecute = false,
							RedirectStandardOutput = true
						},
						EnableRaisingEvents = true
				};
				process.OutputDataReceived += ProcessOutputDataReceived;
				process.ErrorDataReceived += ProcessErrorDataReceived;
				return process;
		}

        /// <summary>
        /// Processes the error data received.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Diagnostics.DataReceivedEventArgs"/> instance containing the event data.</param>
        private void ProcessErrorDataReceived(object sender, DataReceivedEventArgs e)
		{
			if(e.Data!=null)
			{
				Log.LogError(e.Data);
			}
		}

        /// <summary>
        /// Processes the output data received.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Diagnostics.DataReceivedEventArgs"/> instance containing the event data.</param>
        private void ProcessOutputDataReceived(object sender, DataReceivedEventArgs e)
		{
			if (e.Data != null)
			{
				Log.LogMessage(e.Data);
			}
		}
	}
}
