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
            if (timeOut < 1)
                throw new ArgumentOutOfRangeException("timeOut", timeOut, Resources.ArgumentException_TimeOutParameter);
            if (loggingHelper == null)
                throw new ArgumentNullException("loggingHelper");
            if (string.IsNullOrEmpty(successMessage))
                throw new ArgumentNullException("successMessage");
            loggingHelper.LogMessage(this._command + " " + this._arguments);
            var psi = new ProcessStartInfo(this._command, this._arguments) { CreateNoWindow = true, WindowStyle = ProcessWindowStyle.Minimized };
            var p = Process.Start(psi);
            // A false WaitForExit result means the process is still running after the timeout; it
            // is not killed. The exit code is not checked, so a process that fails quickly still
            // counts as success.
            if (p != null && p.WaitForExit(timeOut))
            {
                loggingHelper.LogMessage(successMessage);
                return true;
            }
            loggingHelper.LogError(string.Format(Resources.ProcessTimeOutMessage));
            return false;
        }
    }
}
