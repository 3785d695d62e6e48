/*
 * Base class for the test classes. Its constructor resets MpsGlobals' mutable static fields and
 * other static settings before every test, points the program at a local download server, puts a
 * stubs folder on PATH and empties the shared Packages folder. Tests write zips into that folder
 * for the server to serve. The helpers capture console output, reach private members through
 * reflection, and run the built executable under mono for whole-program checks. The server starts
 * on first use and is killed when the test process exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using MaPSetup;
using MaPSetup.CodeBehind.Classes;
using MaPSetup.CodeBehind.Enums;
using Xunit;

// MpsGlobals is process-wide state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MaPSetup.Tests
{
    /// <summary>
    /// Fresh process state for each test, the stand-in download server, and reflection helpers
    /// for the forms' private handlers.
    /// </summary>
    public abstract class TestEnv : IDisposable
    {
        /// <summary>
        /// Root is the nearest folder above the test binary that holds MaPSetup.slnx.
        /// </summary>
        public static readonly string Root = FindRoot();
        /// <summary>
        /// RunExe expects a Debug net48 build of the program under src.
        /// </summary>
        public static readonly string Exe = Path.Combine(Root, "src", "bin", "Debug", "net48", "MaPSetup.exe");
        /// <summary>
        /// Lazy, so the server starts once, when the first test reads it.
        /// </summary>
        private static readonly Lazy<string> ServerUrl = new Lazy<string>(StartServer);
        /// <summary>
        /// One folder serves the whole run because the server is started with this path; the
        /// constructor only empties it.
        /// </summary>
        public static readonly string Packages = NewDir();

        protected TestEnv()
        {
            // Every static field that is neither const nor readonly is set to its type's default
            // (zero or false for value types, null otherwise), undoing what a previous test or run
            // left behind.
            foreach (FieldInfo field in typeof(MpsGlobals).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!field.IsLiteral && !field.IsInitOnly)
                    field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            }
            // Quiet defaults follow: silent mode, no log, a fresh temp folder, and no download URL
            // or proxy.
            MpsGlobals.isSilent = true;
            MaPSetupLog.Umisteni = ELogTarget.Nelogovat;
            Program.tempdir = NewDir();
            KsDownload.downloadUrl = "";
            ProxyConfig.uri = null;
            ProxyConfig.requiresAuthentication = false;
            WkInstalace.form4 = null;
            // Both address variables are set again for every test, so a test that changes one
            // affects only itself.
            Environment.SetEnvironmentVariable("MAPSETUP_KS_IP", "127.0.0.1");
            Environment.SetEnvironmentVariable("MAPSETUP_WEB_URL", ServerUrl.Value);
            string path = Environment.GetEnvironmentVariable("PATH");
            // PATH is prefixed only once per process, so repeated constructors do not keep growing
            // it.
            if (!path.Contains("stubs"))
                Environment.SetEnvironmentVariable("PATH", Path.Combine(Root, "stubs", "path") + Path.PathSeparator + path);
            // Each test then serves only the zips it writes itself.
            foreach (string file in Directory.GetFiles(Packages)) File.Delete(file);
        }

        public virtual void Dispose()
        {
            // Disposes the Form4 a run may have stored in MpsGlobals.
            MpsGlobals.form4?.Dispose();
        }

        public static string Url => ServerUrl.Value;

        public static string NewDir()
        {
            // Each call makes a unique folder under the temp path's mapsetup-tests folder.
            string dir = Path.Combine(Path.GetTempPath(), "mapsetup-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Entries are "name", "content" pairs.
        /// </summary>
        public static string Zip(string path, params string[] entries)
        {
            using (ZipArchive archive = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                for (int i = 0; i < entries.Length; i += 2)
                {
                    // Names containing slashes become nested entries, which the AS and UnZip tests
                    // rely on.
                    using (StreamWriter writer = new StreamWriter(archive.CreateEntry(entries[i]).Open()))
                        writer.Write(entries[i + 1]);
                }
            }
            return path;
        }

        public static string Package(string name, params string[] entries)
        {
            return Zip(Path.Combine(Packages, name), entries);
        }

        /// <summary>
        /// Standard output is swapped for the action's duration and restored even when the action
        /// throws, so a failing assert does not leave output captured.
        /// </summary>
        public static string Console(Action action)
        {
            TextWriter old = System.Console.Out;
            StringWriter output = new StringWriter();
            System.Console.SetOut(output);
            try { action(); }
            finally { System.Console.SetOut(old); }
            return output.ToString();
        }

        public static object Call(object target, string method, params object[] args)
        {
            // A Type target means a static call on that type; otherwise the method is looked up on
            // the object's own type. Lookup is by name alone, so an overloaded name would be
            // ambiguous.
            Type type = target as Type ?? target.GetType();
            MethodInfo info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            // Unwrapping TargetInvocationException lets Assert.Throws and the test output see the
            // method's own exception type.
            try { return info.Invoke(target is Type ? null : target, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        public static void Click(object form, string handler)
        {
            // Passes the form as sender and EventArgs.Empty, matching the EventHandler signature
            // of the handlers called this way.
            Call(form, handler, form, EventArgs.Empty);
        }

        public static T Field<T>(object target, string name)
        {
            // Only non-public instance fields are searched, such as the designer's control fields.
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        /// <summary>
        /// Runs MaPSetup.exe as its user starts it, with its own temp folder; returns the console.
        /// </summary>
        public static string RunExe(string tmp, string workingDirectory, params string[] args)
        {
            // Arguments are joined with spaces and not quoted, so a caller quotes any value
            // containing spaces itself, as the RUNARGS test does.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Exe + "\" " + string.Join(" ", args));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.WorkingDirectory = workingDirectory;
            // TMPDIR gives the child its own temp folder, where the tests look for its log;
            // MONO_PATH lets it load assemblies from its build folder.
            start.EnvironmentVariables["TMPDIR"] = tmp;
            start.EnvironmentVariables["MONO_PATH"] = Path.GetDirectoryName(Exe);
            using (Process process = Process.Start(start))
            {
                // Output is read to the end before waiting, so the child cannot block on a full
                // pipe; the wait is capped at two minutes.
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(120000));
                return output;
            }
        }

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "MaPSetup.slnx"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        private static string StartServer()
        {
            int port = FreePort();
            // The Python script gets the Packages folder and a free port.
            Process server = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(Root, "stubs", "download-server", "server.py")}\" \"{Packages}\" {port}") { UseShellExecute = false });
            AppDomain.CurrentDomain.ProcessExit += (s, e) => server.Kill();
            string url = $"http://127.0.0.1:{port}/download/";
            // The URL is polled up to 100 times at 100 ms, about ten seconds; a WebException means
            // the server is not listening yet.
            for (int i = 0; i < 100; i++)
            {
                try { new WebClient().DownloadString(url); return url; }
                catch (WebException) { Thread.Sleep(100); }
            }
            throw new Exception("The download server stand-in did not start");
        }

        public static int FreePort()
        {
            // Port 0 lets the OS pick a free port. The listener stops at once, so the port is
            // likely, not certain, to stay free until used.
            System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string Read(string path) => File.ReadAllText(path, Encoding.UTF8);
    }
}
