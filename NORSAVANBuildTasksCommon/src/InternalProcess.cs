/*
 * Runs an external command with arguments, waits a bounded time for it, and reports the result
 * through an MSBuild TaskLoggingHelper. The command line is logged before the process starts. The
 * success message is logged only when the process exits with code zero within the timeout, while a
 * timeout or a failed start logs an error.
 */
namespace NORSAVAN.BuildTasks.Common
{
    using System;
    using System.Diagnostics;
    using NORSAVAN.BuildTasks.Common.Properties;
    using Microsoft.Build.Utilities;

    internal class InternalProcess
    {
        private readonly string _command;

        private readonly string _arguments;

        // ---> c'tor ------------------------------------------------------------

        public InternalProcess(string command, string arguments)
        {
            this._command = command;
            this._arguments = arguments;
        }

        // ---> public methods ---------------------------------------------------

        public bool Run(int timeOut, TaskLoggingHelper loggingHelper, string successMessage)
        {
            // timeOut is in milliseconds, as given to Process.WaitForExit(int), and must be at
            // least 1.
            if (timeOut < 1)
                throw new ArgumentOutOfRangeException("timeOut", timeOut, Resources.ArgumentException_TimeOutParameter);
            if (loggingHelper == null)
                throw new ArgumentNullException("loggingHelper");
            if (string.IsNullOrEmpty(successMessage))
                throw new ArgumentNullException("successMessage");
            loggingHelper.LogMessage(this._command + " " + this._arguments);
            var psi = new ProcessStartInfo(this._command, this._arguments) { CreateNoWindow = true, WindowStyle = ProcessWindowStyle.Minimized };
            using var p = Process.Start(psi);
            // A false WaitForExit result means the process is still running after the timeout; it
            // is not killed. A nonzero exit code counts as failure.
            if (p != null && p.WaitForExit(timeOut))
            {
                if (p.ExitCode != 0)
                    return false;
                loggingHelper.LogMessage(successMessage);
                return true;
            }
            // If Process.Start returned null, p?.Id is null and the message shows an empty
            // placeholder.
            loggingHelper.LogError(string.Format(Resources.ProcessTimeOutMessage, p?.Id));
            return false;
        }
    }
}
