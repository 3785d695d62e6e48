/*
 * Runs Form4's command-line path for the desktop application and the portal. Prepare sets the
 * version, action and single package in MpsGlobals, and Package supplies the zip through the local
 * server. Results are read from the target folders, Form4's version getters, the registry and
 * InfoTxt. The success tests install or update and then remove with Smazani, checking that folders
 * and recorded versions are gone; the failure test checks the error text and that an existing
 * install is untouched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MaPSetup.CodeBehind.Classes;
using MaPSetup.CodeBehind.Enums;
using MaPSetup.GUI.General;
using Xunit;

namespace MaPSetup.Tests
{
    public class Form4Tests : TestEnv
    {
        /// <summary>
        /// Sets only version, action and package list; product flags and paths are left to each
        /// test.
        /// </summary>
        private void Prepare(string package, string verze, EAkce akce)
        {
            MpsGlobals.verze = verze;
            MpsGlobals.akce = akce;
            MpsGlobals.zipFilenames = new List<string> { package };
        }

        [Fact]
        public void Desktop_application_is_installed_and_removed()
        {
            // The package has an entry in a subfolder, so extraction must create directories.
            Package("PBD10100.zip", "MAIN.EXE", "main", "dll/a.dll", "a");
            MpsGlobals.isTk = true;
            MpsGlobals.TkPath = Path.Combine(NewDir(), "tk");
            Prepare("PBD10100.zip", "10100", EAkce.Instalace);

            string output = Console(() => new Form4().ProvedZPrikazoveRadky());
            Assert.Contains("Hotovo.", output);
            Assert.Equal("a", File.ReadAllText(Path.Combine(MpsGlobals.TkPath, "dll", "a.dll")));
            Assert.Equal("10100", Form4.GetActualVerzeTk());
            // The install path is recorded and read back through RegistrMaPSetup.
            Assert.Equal(MpsGlobals.TkPath, RegistrMaPSetup.GetTkPath());

            MpsGlobals.akce = EAkce.Smazani;
            // Removal runs on a new Form4 with the same globals.
            new Form4().ProvedZPrikazoveRadky();
            Assert.False(Directory.Exists(MpsGlobals.TkPath));
            Assert.Null(Form4.GetActualVerzeTk());
        }

        [Fact]
        public void A_missing_package_version_or_action_is_reported_and_nothing_is_touched()
        {
            MpsGlobals.isTk = true;
            MpsGlobals.TkPath = NewDir();
            File.WriteAllText(Path.Combine(MpsGlobals.TkPath, "MAIN.EXE"), "old");

            // 10200 is asked for while only PBD10100 is listed; the error names the package built
            // from the prefix and the requested version.
            Prepare("PBD10100.zip", "10200", EAkce.Aktualizace);
            Assert.Contains("ERROR: Balíček PBD10200.zip není k dispozici.", Console(() => new Form4().ProvedZPrikazoveRadky()));
            Prepare("PBD10100.zip", null, EAkce.Aktualizace);
            Assert.Contains("ERROR: Není určena verze", Console(() => new Form4().ProvedZPrikazoveRadky()));
            // RegistraceDll is not accepted as an action on this path.
            Prepare("PBD10100.zip", "10100", EAkce.RegistraceDll);
            Assert.Contains("ERROR: Není zvolena akce", Console(() => new Form4().ProvedZPrikazoveRadky()));
            Prepare("PBD10100.zip", "10100", EAkce.Aktualizace); // listed, yet the server lacks it
            // TestEnv empties Packages before each test, so the download of the listed package
            // fails.
            Assert.Contains("ERROR: Stažení souboru PBD10100.zip", Console(() => new Form4().ProvedZPrikazoveRadky()));

            // None of the four failed runs changed the existing MAIN.EXE.
            Assert.Equal("old", File.ReadAllText(Path.Combine(MpsGlobals.TkPath, "MAIN.EXE")));
        }

        [Fact]
        public void Portal_instances_are_updated_with_their_pools_stopped_and_started()
        {
            // windir is a temporary folder laid out like the Windows directory, with
            // applicationHost.config where IIS keeps it; the environment variable is pointed at
            // it.
            string windir = NewDir(), a = Path.Combine(NewDir(), "a"), b = Path.Combine(NewDir(), "b");
            string config = Path.Combine(windir, "system32", "inetsrv", "config", "applicationHost.config");
            Directory.CreateDirectory(Path.GetDirectoryName(config));
            // Pool A has no autoStart attribute and B has autoStart false; each pool's application
            // maps to one of the two instance folders.
            File.WriteAllText(config, "<configuration><system.applicationHost><applicationPools><add name=\"A\" /><add name=\"B\" autoStart=\"false\" /></applicationPools>"
                + $"<sites><site name=\"web\"><application path=\"/a\" applicationPool=\"A\"><virtualDirectory path=\"/\" physicalPath=\"{a}\" /></application>"
                + $"<application path=\"/b\" applicationPool=\"B\"><virtualDirectory path=\"/\" physicalPath=\"{b}\" /></application></site></sites></system.applicationHost></configuration>");
            Environment.SetEnvironmentVariable("windir", windir);
            // Each instance has an image to keep, an old page to remove, and a web.config with the
            // old skin, a custom key and an authorization section containing a comment.
            foreach (string dir in new[] { a, b })
            {
                Directory.CreateDirectory(Path.Combine(dir, "Images"));
                File.WriteAllText(Path.Combine(dir, "Images", "logo.png"), "logo");
                File.WriteAllText(Path.Combine(dir, "old.aspx"), "old");
                File.WriteAllText(Path.Combine(dir, "web.config"), "<configuration><appSettings><add key=\"Telerik.Skin\" value=\"Old\" /><add key=\"Mine\" value=\"1\" /></appSettings>"
                    + "<system.web><authorization><!-- pravidla --><allow users=\"*\" /></authorization></system.web></configuration>");
            }
            // The package's web.default.config carries the new skin value.
            Package("PRT10100.zip", "web.default.config", "<configuration><appSettings><add key=\"Telerik.Skin\" value=\"Metro\" /></appSettings></configuration>", "index.aspx", "new");
            MpsGlobals.isWk = true;
            MpsGlobals.wkPath1 = a;
            MpsGlobals.wkPath2 = b;
            Prepare("PRT10100.zip", "10100", EAkce.Aktualizace);

            Assert.Contains("Hotovo.", Console(() => new Form4().ProvedZPrikazoveRadky()));

            string pools = File.ReadAllText(config);
            // After the update, A is recorded as Started; B was stopped and, with autoStart false,
            // not started again.
            Assert.Contains("<add name=\"A\" state=\"Started\" />", pools);
            Assert.Contains("<add name=\"B\" autoStart=\"false\" state=\"Stopped\" />", pools); // stopped, and not started
            foreach (string dir in new[] { a, b })
            {
                // The update removes old pages, adds the new ones and keeps Images. web.config
                // takes the skin from the template, keeps the custom key, gains a deny rule for
                // anonymous users and leaves the previous file as web.backup.config.
                Assert.False(File.Exists(Path.Combine(dir, "old.aspx")));
                Assert.Equal("new", File.ReadAllText(Path.Combine(dir, "index.aspx")));
                Assert.Equal("logo", File.ReadAllText(Path.Combine(dir, "Images", "logo.png")));
                Assert.Contains("value=\"Metro\"", File.ReadAllText(Path.Combine(dir, "web.config")));
                Assert.Contains("key=\"Mine\"", File.ReadAllText(Path.Combine(dir, "web.config")));
                Assert.Contains("<deny users=\"?\" />", File.ReadAllText(Path.Combine(dir, "web.config")));
                Assert.Contains("value=\"Old\"", File.ReadAllText(Path.Combine(dir, "web.backup.config")));
            }
            Assert.Equal("10100", Form4.GetActualVerzeWk());
            // The second instance's path is stored under InstancePortalu_02.
            Assert.Equal(b, InfoTxt.GetParam(EProdukt.Portal, "InstancePortalu_02"));

            MpsGlobals.akce = EAkce.Smazani;
            new Form4().ProvedZPrikazoveRadky();
            // Smazani deletes both instance folders.
            Assert.False(Directory.Exists(a) || Directory.Exists(b));
            Assert.Null(Form4.GetActualVerzeWk());
        }
    }
}
