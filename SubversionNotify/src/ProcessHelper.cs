using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;

namespace SubversionNotify
{
    /// <summary>
    /// Starts a command line program, waits for it and keeps all that it wrote.
    /// </summary>
    internal class ProcessHelper
    {
        /// <summary>
        /// All that the program wrote to its standard output
        /// </summary>
        public string Output
        {
            get { return output; }
        }

        /// <summary>
        /// All that the program wrote to its standard error
        /// </summary>
        public string Error
        {
            get { return error; }
        }

        private string output = string.Empty;
        private string error = string.Empty;

        internal int ExecuteProcess(string exe, string arguments)
        {
            return ExecuteProcess(exe, arguments, false);
        }

        /// <summary>
        /// Runs the program and returns its exit code.
        /// </summary>
        /// <param name="utf8Output">read the output as UTF-8</param>
        internal int ExecuteProcess(string exe, string arguments, bool utf8Output)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(exe, arguments);
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            if (utf8Output)
            {
                startInfo.StandardOutputEncoding = Encoding.UTF8;
                startInfo.StandardErrorEncoding = Encoding.UTF8;
            }

            using (Process process = Process.Start(startInfo))
            {
                // The error stream is read on its own task, so that neither pipe fills up and blocks the program
                Task<string> errorReader = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd();
                error = errorReader.Result;
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
