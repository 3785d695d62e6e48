/*
 * Covers fetching packages and choosing a version. Most tests put zips and a MAPSETUPLIST.TXT into
 * the Packages folder, which the local HTTP server from TestEnv serves, then read the outcome from
 * MpsGlobals, Form1's label or files in Program.tempdir. Two tests run the built MaPSetup.exe as
 * its own process through RunExe, checking the RUNAPP copy-and-start path and a silent update
 * handed to a second instance. In local mode packages come from the current folder instead of the
 * server.
 */
using System;
using System.IO;
using System.Windows.Forms;
using MaPSetup.CodeBehind.Classes;
using MaPSetup.CodeBehind.Enums;
using MaPSetup.GUI.General;
using Xunit;

namespace MaPSetup.Tests
{
    public class DownloadTests : TestEnv
    {
        /// <summary>
        /// Each line is a version, a tab, and either ALL or comma-separated ICO numbers. 10200 is
        /// released only to the two listed numbers, so any other client gets 10100.
        /// </summary>
        private const string List = "10000\tALL\n10100\tALL\n10200\t12345678,87654321\n";

        [Fact]
        public void Form1_shows_the_installed_version_after_reading_the_server()
        {
            Package("PBD10100.zip", "MAIN.EXE", "x");
            File.WriteAllText(Path.Combine(Packages, "MAPSETUPLIST.TXT"), List);
            InfoTxt.SetParam(EProdukt.DesktopovaAplikace, "Verze", "09900");

            using (Form1 form1 = new Form1())
            {
                // The Shown handler is called directly. It reads the server listing, collects the
                // package names and shows the installed version from InfoTxt.
                Click(form1, "Form1_Shown");
                Assert.Contains("PBD10100.zip", MpsGlobals.zipFilenames);
                Assert.StartsWith(" - Nainstalováno: 09900", Field<Label>(form1, "lblTK").Text);
            }
        }

        [Fact]
        public void A_newer_MaPSetup_on_the_server_is_downloaded_and_unpacked()
        {
            string zip = Package("MaPSetup.zip", "MaPSetup.exe", "new");
            File.WriteAllText(Path.Combine(Packages, "MAPSETUPLIST.TXT"), List);
            // The zip's timestamp is set relative to the running executable. One hour older gives
            // no update; three hours newer is downloaded and unpacked into tempdir.
            File.SetLastWriteTime(zip, File.GetLastWriteTime(Application.ExecutablePath).AddHours(-1));
            Assert.False(Program.AktualizujMapSetup(new string[0]));

            File.SetLastWriteTime(zip, File.GetLastWriteTime(Application.ExecutablePath).AddHours(3));
            Assert.True(Program.AktualizujMapSetup(new string[0]));
            Assert.Equal("new", File.ReadAllText(Path.Combine(Program.tempdir, "MaPSetup.exe")));
        }

        [Fact]
        public void The_version_is_the_newest_released_to_the_ICO_or_the_forced_one()
        {
            File.WriteAllText(Path.Combine(Packages, "MAPSETUPLIST.TXT"), List);
            MpsGlobals.akce = EAkce.Aktualizace;
            // Without an ICO, the newest version released to ALL is chosen: 10100.
            KsDownload.GetZipFilenames();
            Assert.Equal("10100", MpsGlobals.verze);

            // ICO 87654321 is listed for 10200, so that release is chosen.
            MpsGlobals.icKlienta = "87654321";
            KsDownload.GetZipFilenames();
            Assert.Equal("10200", MpsGlobals.verze);

            // With forceVersion the given version is kept, even an older one.
            MpsGlobals.forceVersion = true;
            MpsGlobals.verze = "10000";
            KsDownload.GetZipFilenames();
            Assert.Equal("10000", MpsGlobals.verze);

            MpsGlobals.verze = null; // FORCEVERSION without VERSION is reported
            // The message names FORCEVERSION, and the choice falls back to the newest version for
            // the ICO still set, 10200.
            string output = Console(() => KsDownload.GetZipFilenames());
            Assert.Contains("FORCEVERSION", output);
            Assert.Equal("10200", MpsGlobals.verze);
        }

        [Fact]
        public void A_line_without_a_tab_is_skipped_and_an_empty_MAPSETUPLIST_is_reported()
        {
            // "10100 ALL" uses a space and "10050" has no tab, so both are skipped. 10000 is then
            // the newest for any ICO, and the parse still succeeds.
            Assert.True(KsDownload.ParseMapSetupListTXT2VerzeICO("10100 ALL\n10050\n10000\tALL"));
            Assert.Equal("10000", KsDownload.GetNewestVersionByIc("12345678"));
            // A list holding only whitespace returns false and the message names the file.
            string output = Console(() => Assert.False(KsDownload.ParseMapSetupListTXT2VerzeICO(" ")));
            Assert.Contains("MAPSETUPLIST.TXT", output);
        }

        [Fact]
        public void A_stopped_server_is_reported_and_the_fallback_address_is_tried()
        {
            Environment.SetEnvironmentVariable("MAPSETUP_WEB_URL", $"http://127.0.0.1:{FreePort()}/download/");
            string output = Console(() => Assert.Empty(KsDownload.GetZipFilenames()));
            Assert.Contains("https://127.0.0.1/download/", output);
        }

        [Fact]
        public void Local_packages_come_from_the_current_folder()
        {
            string dir = NewDir();
            Zip(Path.Combine(dir, "PBD10300.zip"), "MAIN.EXE", "x");
            Zip(Path.Combine(dir, "PRT10400.zip"), "web.default.config", "<configuration/>");
            string old = Directory.GetCurrentDirectory();
            // Local packages are looked up in the current directory; finally restores it so later
            // tests are not affected.
            Directory.SetCurrentDirectory(dir);
            try
            {
                MpsGlobals.isLocal = true;
                MpsGlobals.isTk = true;
                Assert.Contains("PBD10300.zip", KsDownload.GetZipFilenames());
                Assert.Equal("10300", MpsGlobals.verze); // without a list, from the package's name

                // Once a list is present it decides the version: ICO 1 is offered 10400, while
                // DownloadFromKs copies the existing local PBD10300.zip into tempdir.
                File.WriteAllText(Path.Combine(dir, "MAPSETUPLIST.TXT"), "10300\tALL\n10400\t1\n");
                MpsGlobals.akce = EAkce.Instalace;
                MpsGlobals.icKlienta = "1";
                KsDownload.GetZipFilenames();
                Assert.Equal("10400", MpsGlobals.verze);
                Assert.True(KsDownload.DownloadFromKs("PBD10300.zip"));
                Assert.True(File.Exists(Path.Combine(Program.tempdir, "PBD10300.zip")));
            }
            finally
            {
                Directory.SetCurrentDirectory(old);
            }
        }

        [Fact]
        public void RUNAPP_copies_the_folder_and_starts_the_program_with_a_log()
        {
            string tmp = NewDir(), source = NewDir(), target = Path.Combine(NewDir(), "b");
            File.WriteAllText(Path.Combine(source, "a.txt"), "a");
            // sh writes ran.txt into its working directory; the file appearing in tmp, the
            // directory given to RunExe, shows the program was started.
            RunExe(tmp, tmp, "/RUNAPP", "sh", "/RUNARGS", "\"-c 'pwd > ran.txt'\"", "/SOURCEDIR", source, "/TARGETDIR", target);

            Assert.Equal("a", File.ReadAllText(Path.Combine(target, "a.txt")));
            // seznam.txt in the target lists each copied file by its source path.
            Assert.Equal(Path.Combine(source, "a.txt"), File.ReadAllText(Path.Combine(target, "seznam.txt")).Trim());
            // The started program runs apart from MaPSetup, so the test polls for its file up to
            // 50 times at 100 ms, about five seconds.
            for (int i = 0; i < 50 && !File.Exists(Path.Combine(tmp, "ran.txt")); i++) System.Threading.Thread.Sleep(100);
            Assert.True(File.Exists(Path.Combine(tmp, "ran.txt")));
            // The log is written into tmp because RunExe points TMPDIR there.
            Assert.Contains("Aplikace ukončena", File.ReadAllText(Path.Combine(tmp, "logMaPSetup.txt")));

            string quiet = NewDir();
            // With /NOLOG the log file still exists and can be read, but it lacks the end-of-run
            // message.
            RunExe(quiet, quiet, "/NOLOG", "/RUNAPP", "true", "/RUNARGS", "x", "/SOURCEDIR", source, "/TARGETDIR", target);
            Assert.DoesNotContain("Aplikace ukončena", File.ReadAllText(Path.Combine(quiet, "logMaPSetup.txt")));
        }

        [Fact]
        public void A_silent_update_runs_in_a_second_instance_and_ends_with_its_work()
        {
            Package("PBD10100.zip", "MAIN.EXE", "main", "sub/lib.txt", "lib");
            File.WriteAllText(Path.Combine(Packages, "MAPSETUPLIST.TXT"), List);
            string tmp = NewDir(), target = Path.Combine(NewDir(), "tk");

            // /SILENT with /UPDATE and /TARGET: the output ends with "Hotovo.", nested zip entries
            // land in subfolders, and the log records the work in a second instance.
            string output = RunExe(tmp, tmp, "/TYPE", "TK", "/UPDATE", "/SILENT", "/TARGET", target);

            Assert.Contains("Hotovo.", output);
            Assert.Equal("lib", File.ReadAllText(Path.Combine(target, "sub", "lib.txt")));
            Assert.Contains("2. instanci", File.ReadAllText(Path.Combine(tmp, "logMaPSetup.txt")));
            // The version written by the other process is visible to this test process afterwards.
            Assert.Equal("10100", Form4.GetActualVerzeTk());
        }
    }
}
