/*
 * Launches the external executable named by SetAppName, with its path resolved against the current
 * directory, and passes it the COM port set by SetPortNumber and the programmer path. Both setters
 * must run first, because the fields start empty. Each line the program writes to standard output
 * is raised as an event while the program runs.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace SwDownload
{
    /// <summary>
    /// Runs the program QSaharaServer, which sends a firehose programmer to the phone over Sahara.
    /// </summary>
    internal class QSaharaServer
    {
        public event SwDownloadEventHandler OnSwDownloadEvent;

        private string port = "";
        private string appName = "";

        public void SetPortNumber(uint portNumber)
        {
            // For port 5 this gives \\.\COM5, the Win32 device-path form, which also opens ports
            // numbered above 9.
            port = @"\\.\COM" + portNumber;
        }

        public void SetAppName(string name)
        {
            appName = name;
        }

        public string GetAppName()
        {
            return appName;
        }

        /// <summary>Sends the programmer; throws with the program's last line when it fails.</summary>
        public void QSaharaServerDownloadArmPrg(string programmer)
        {
            ProcessStartInfo start = new ProcessStartInfo(Path.GetFullPath(appName), "-p " + port + " -s 13:\"" + programmer + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process program = Process.Start(start))
            {
                string last = null, line;
                while ((line = program.StandardOutput.ReadLine()) != null)
                {
                    OnSwDownloadEvent?.Invoke(this, line);
                    // Blank lines are skipped, so the line kept for the error message is the last
                    // one with text.
                    last = line.Trim().Length > 0 ? line : last;
                }
                string error = program.StandardError.ReadToEnd().Trim();
                program.WaitForExit();
                // On failure, the message is the trimmed standard error text if there is any.
                // Otherwise it is the last non-blank output line, and if there was none, it gives
                // the exit code.
                if (program.ExitCode != 0)
                    throw new Exception(error.Length > 0 ? error : last ?? "QSaharaServer failed with exit code " + program.ExitCode);
            }
        }
    }
}
