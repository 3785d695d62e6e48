/*
 * Exercises the application-server installer end to end. Packages are zipped into the shared
 * Packages folder and AsConfig rows are placed in MpsGlobals. Form4's command-line path then runs
 * the install, update or removal, and the outcome is read back from service queries, config files
 * and InfoTxt parameters. Other tests call AsConfig's batch-sequence builders and its Save,
 * Kontrola and Load round trip, and reach FormAs3Expert's private validation through TestEnv's
 * reflection helpers. TestEnv resets MpsGlobals before every test, so each test sets the globals
 * it needs before calling Run.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using MaPSetup.CodeBehind.Classes;
using MaPSetup.CodeBehind.Enums;
using MaPSetup.GUI.General;
using Xunit;

namespace MaPSetup.Tests
{
    public class AsTests : TestEnv
    {
        /// <summary>
        /// Config template with a supportedRuntime section, an empty connection string and
        /// tempPath, a base address on port 8444 and an assemblyBinding section. After install the
        /// row's own port and encoded connection string must appear in its place, and the merge
        /// test relies on the runtime and binding sections differing from the older file.
        /// </summary>
        private const string DefaultConfig = "<configuration><startup><supportedRuntime version=\"v4.0\" sku=\".NETFramework,Version=v4.8\" /></startup>"
            + "<connectionStrings><add name=\"default\" connectionString=\"\" providerName=\"\" /></connectionStrings><appSettings><add key=\"tempPath\" value=\"\" /></appSettings>"
            + "<system.serviceModel><services><service name=\"AlriDor.AS.WCF.KSWebAPI\"><host><baseAddresses><add baseAddress=\"http://localhost:8444/WCFService\" /></baseAddresses></host></service></services></system.serviceModel>"
            + "<runtime><assemblyBinding xmlns=\"urn:schemas-microsoft-com:asm.v1\"><dependentAssembly><assemblyIdentity name=\"A\" /></dependentAssembly></assemblyBinding></runtime></configuration>";

        /// <summary>
        /// The connection string is passed through ConnectionStringSecured.Encoded, so the
        /// installed config carries the password in coded form between markers rather than as plain
        /// text.
        /// </summary>
        private static AsConfig Row(string root, string name, bool auto, int port)
        {
            return new AsConfig { Akce = EAkce.Instalace, Path = root, Name = name, Platforma = "ODBC", Provider = "System.Data.Odbc",
                ConnectionString = new ConnectionStringSecured("Dsn=mzdy;Uid=u;Pwd=tajne").Encoded, Auto = auto, Port = port };
        }

        private static void Run(List<AsConfig> rows)
        {
            // Passing null leaves MpsGlobals.asConfigList as it is, so the update run works on
            // whatever list is already there.
            Form4 form4 = new Form4();
            if (rows != null) MpsGlobals.asConfigList = rows;
            // Console captures everything ProvedZPrikazoveRadky prints, and each run must end with
            // "Hotovo.".
            Assert.Contains("Hotovo.", Console(form4.ProvedZPrikazoveRadky));
        }

        [Fact]
        public void Instances_are_installed_updated_and_removed_with_their_services()
        {
            // The server template is named .default.config; installation writes the .config next
            // to the binary, which is the file the asserts read.
            Package("APS10100.zip", "ASServer/bin/Release/ASServer.exe.default.config", DefaultConfig,
                "ASSeanceManager/ASSeanceManager.exe.default.config", "<configuration><appSettings /></configuration>");
            string root = NewDir();
            MpsGlobals.isAs = true;
            MpsGlobals.verze = "10100";
            MpsGlobals.akce = EAkce.Instalace;
            MpsGlobals.zipFilenames = new List<string> { "APS10100.zip" };
            // Both rows share one root. The first starts automatically on port 9001 and the second
            // manually on 9002, so start type and port tell the two services apart.
            List<AsConfig> rows = new List<AsConfig> { Row(root, "Instance-001", true, 9001), Row(root, "Instance-002", false, 9002) };

            Run(rows);
            // Service names are looked up by binary path, so the test does not depend on how
            // install names them; the two names must differ even ignoring case.
            string first = AsInstalace.GetInstaledServiceNameByExe(rows[0].BinPath()), second = AsInstalace.GetInstaledServiceNameByExe(rows[1].BinPath());
            Assert.NotNull(first);
            Assert.NotNull(second);
            Assert.NotEqual(first.ToLower(), second.ToLower());
            Assert.True(AsInstalace.IsServiceStartupTypeAuto(first));
            Assert.False(AsInstalace.IsServiceStartupTypeAuto(second));
            string config = File.ReadAllText(rows[1].BinPath() + ".config");
            Assert.Contains("http://localhost:9002/WCFService", config);
            Assert.Contains("Pwd=!!!GALVANOR1!!!", config);
            // The session manager's config lists each instance folder, here Instance-002 under
            // root.
            string manager = File.ReadAllText(Path.Combine(root, "ASSeanceManager", "ASSeanceManager.exe.config"));
            Assert.Contains(Path.Combine(root, "Instance-002"), manager);
            Assert.Equal("10100", Form4.GetActualVerzeAs());

            // /TYPE AS /UPDATE: the installed instances keep their services and settings.
            MpsGlobals.akce = EAkce.Aktualizace;
            // After the update the list still holds both rows, the first instance keeps its
            // service name and the second keeps port 9002.
            Run(null);
            Assert.Equal(2, MpsGlobals.asConfigList.Count);
            Assert.Equal(first, AsInstalace.GetInstaledServiceNameByExe(rows[0].BinPath()));
            Assert.Equal(9002, MpsGlobals.asConfigList.Find(c => c.Name == "Instance-002").Port);

            // Rows for removal are read back from the registry, and only Instance-002 is marked
            // Smazani; the other row keeps the action it was read with.
            List<AsConfig> installed = RegistrMaPSetup.GetAsConfigs();
            installed.Find(c => c.Name == "Instance-002").Akce = EAkce.Smazani;
            Run(installed);
            // Asking sc to stop the removed service shows whether it still exists.
            Process query = Process.Start("sc", "stop " + second); // Mono's registry keeps what this process read
            query.WaitForExit();
            Assert.Equal(1060 % 256, query.ExitCode); // sc's 1060; Linux keeps an exit code's low byte
            Assert.False(Directory.Exists(Path.Combine(root, "Instance-002")));
            // InfoTxt now counts one instance, and the folder key for index 1 is gone.
            Assert.Equal("1", InfoTxt.GetParam(EProdukt.AplikacniServer, "AS_Count"));
            Assert.Null(InfoTxt.GetParam(EProdukt.AplikacniServer, "Adresar_KSAS_1"));

            // The first service is deleted so that later runs do not find it installed.
            Process.Start("sc", "delete " + first).WaitForExit();
        }

        [Fact]
        public void Sequences_name_the_service_and_its_start()
        {
            // The "/as" root is never created; this test only builds strings.
            AsConfig row = Row("/as", "Inst1", true, 9001);
            // With Auto true there are four commands: create with start= auto, a description
            // naming the database from the connection string, start with the URL on the row's
            // port, and the network triggers.
            Assert.Equal("sc create ASServer1 binPath= \"\\\"" + row.BinPath() + "\\\"\" start= auto\r\n"
                + "sc description ASServer1 \"AlriDor-AS (Application Server) pro DB mzdy\"\r\n"
                + "sc start ASServer1 http localhost:9001/WCFService\r\n"
                + "sc triggerinfo ASServer1 start/networkon stop/networkoff\r\n", row.InstallBatSequence("ASServer1"));
            row.Auto = false;
            // With Auto false only two non-empty lines remain; which two is not asserted.
            Assert.Equal(2, row.InstallBatSequence("ASServer").Split(new[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries).Length);
            // Uninstall is stop then delete, joined without a trailing line break.
            Assert.Equal("sc stop ASServer\r\nsc delete ASServer", row.UninstallBatSequence("ASServer"));
        }

        [Fact]
        public void The_config_is_saved_merged_with_the_default_and_loaded_back()
        {
            AsConfig row = Row(NewDir(), "Instance-001", true, 9005);
            Directory.CreateDirectory(Path.GetDirectoryName(row.BinPath()));
            File.WriteAllText(row.BinPath() + ".default.config", DefaultConfig);
            // The existing config differs from the default in runtime version, binding identity
            // and the missing providerName attribute, so Save has something to merge.
            File.WriteAllText(row.BinPath() + ".config", DefaultConfig.Replace("v4.8", "v4.5").Replace("name=\"A\"", "name=\"Old\"").Replace(" providerName=\"\"", ""));

            // Save merges into the .config and keeps the previous file as .backup.config, which
            // still holds v4.5.
            row.Save();
            string info = "";
            // The first Kontrola reports both differing sections. The later call leaves info
            // empty, so the value is replaced rather than appended to.
            row.Kontrola(ref info);
            Assert.Contains("supportedRuntime", info);
            Assert.Contains("assemblyBinding", info);
            Assert.Contains("v4.5", File.ReadAllText(row.BinPath() + ".backup.config"));

            AsConfig loaded = new AsConfig();
            // Load takes the instance folder, path plus name, and recovers Path and Name from it
            // along with the settings in its config.
            loaded.Load(Path.Combine(row.Path, row.Name));
            Assert.Equal(row.Path, loaded.Path);
            Assert.Equal("Instance-001", loaded.Name);
            Assert.Equal(9005, loaded.Port);
            Assert.Equal("ODBC", loaded.Platforma);
            Assert.Equal("Dsn=mzdy;Uid=u;Pwd=*****", loaded.ConnectionStringHesloSHvezdickama);
            // tempPath, empty in the template, is filled with the instance's Temp folder.
            Assert.Equal(Path.Combine(row.Path, row.Name, "Temp"), AsGetTemp(loaded));
            row.Kontrola(ref info);
            Assert.Equal("", info);
        }

        [Fact]
        public void FormAs3Expert_marks_emptied_cells_and_still_finds_a_free_name()
        {
            AsConfig row = Row(NewDir(), "Instance-001", true, 9001);
            Directory.CreateDirectory(Path.GetDirectoryName(row.BinPath()));
            // Only a config with a connection string is written. InfoTxt then registers the
            // instance folder under index 0, so the form in update mode loads it as its first row.
            File.WriteAllText(row.BinPath() + ".config", DefaultConfig.Replace("connectionString=\"\"", "connectionString=\"Dsn=mzdy\""));
            InfoTxt.SetParam(EProdukt.AplikacniServer, "AS_Count", "1");
            InfoTxt.SetParam(EProdukt.AplikacniServer, "Adresar_KSAS_0", Path.Combine(row.Path, row.Name));
            MpsGlobals.akce = EAkce.Aktualizace;
            using (FormAs3Expert form = new FormAs3Expert())
            {
                // The handler is private, so a delegate is built by name to unsubscribe it before
                // the using block disposes the form.
                form.FormClosing -= (FormClosingEventHandler)System.Delegate.CreateDelegate(typeof(FormClosingEventHandler), form, "FormAS3Expert_FormClosing"); // it ends the application
                form.Show();
                DataGridViewRow cells = Field<DataGridView>(form, "dgvTabulka").Rows[0];
                cells.Cells["Path"].Value = null;
                cells.Cells["Name"].Value = null;
                // With Path and Name emptied, VerificateRow rejects the row and paints the empty
                // Path cell red.
                Assert.False((bool)Call(form, "VerificateRow", cells));
                Assert.Equal(Color.Red, cells.Cells["Path"].Style.BackColor);
                // With the row's name cleared, Instance-001 counts as unused again.
                Assert.Equal("Instance-001", Call(form, "getUnusedName"));
                // The event args' constructor is non-public, so it is created by reflection with
                // the Name column index, row 0 and an empty value.
                DataGridViewCellValidatingEventArgs leaving = (DataGridViewCellValidatingEventArgs)System.Activator.CreateInstance(typeof(DataGridViewCellValidatingEventArgs),
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new object[] { cells.Cells["Name"].ColumnIndex, 0, "" }, null);
                Call(form, "dgvTabulka_CellValidating", form, leaving);
                // Leaving an empty Name cell does not cancel validation.
                Assert.False(leaving.Cancel);
            }
        }

        /// <summary>
        /// Reads tempPath back from the installed config through XmlF.
        /// </summary>
        private static string AsGetTemp(AsConfig config)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.Load(config.BinPath() + ".config");
            return XmlF.GetAppSetings(doc, "tempPath");
        }
    }
}
