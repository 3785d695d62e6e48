// Stand-in for Windows' ODBC administrator (ODBCAD32.EXE), for MaPSetup's DB connection dialog.
// It writes the data sources that unixODBC knows (odbcinst -q -s), each with its driver, into the
// registry key where Windows' administrator keeps them and RegistrMaPSetup.GetOdbcStrings reads
// them: HKLM\SOFTWARE\ODBC\ODBC.INI\ODBC Data Sources.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Win32;

static class Program
{
    static int Main()
    {
        Dictionary<string, string> sources = new Dictionary<string, string>();
        foreach (string line in Odbcinst("-q -s"))
        {
            string name = line.Trim().TrimStart('[').TrimEnd(']');
            if (name.Length == 0) continue;
            string driver = "";
            foreach (string setting in Odbcinst("-q -s -n \"" + name + "\""))
            {
                if (setting.StartsWith("Driver=", StringComparison.OrdinalIgnoreCase))
                    driver = setting.Substring("Driver=".Length).Trim();
            }
            sources[name] = driver;
        }

        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\ODBC\ODBC.INI\ODBC Data Sources"))
        {
            foreach (string old in key.GetValueNames())
            {
                if (!sources.ContainsKey(old)) key.DeleteValue(old);
            }
            foreach (KeyValuePair<string, string> source in sources)
            {
                key.SetValue(source.Key, source.Value);
                Console.WriteLine(source.Key + " = " + source.Value);
            }
        }
        return 0;
    }

    static string[] Odbcinst(string arguments)
    {
        ProcessStartInfo startInfo = new ProcessStartInfo("odbcinst", arguments);
        startInfo.UseShellExecute = false;
        startInfo.RedirectStandardOutput = true;
        using (Process process = Process.Start(startInfo))
        {
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
