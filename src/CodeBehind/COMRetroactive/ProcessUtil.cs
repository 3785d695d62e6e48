using System;
using System.Diagnostics;
using MaPSetup.CodeBehind.Classes;

namespace MaPSetup.CodeBehind.COMRetroactive
{
    public static class ProcessUtil
    {
        /// <summary>
        /// Starts the command in workingDirectory without a shell and waits for it to end, so a
        /// silent run ends when the started instance ends. A failure is reported through Error.
        /// </summary>
        public static void RunCommandAs(string command, string workingDirectory)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(command);
                startInfo.WorkingDirectory = workingDirectory;
                startInfo.UseShellExecute = false;
                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                MpsGlobals.Error("Nepodařilo se spustit " + command, ex);
            }
        }
    }
}
