/*
 * Drives CsPopUpSimple, the connection-string dialog, without showing it. One test points the ODBC
 * route at a SQLite DSN defined in a temporary odbc.ini; the other reads the rebuilt string the
 * dialog shows for each platform. Results come from the static CsPopUpSimple.Result and from
 * private members reached through TestEnv's helpers.
 */
using System;
using System.IO;
using System.Windows.Forms;
using MaPSetup.CodeBehind.Classes;
using MaPSetup.CodeBehind.Enums;
using MaPSetup.GUI.PopUps;
using Xunit;

namespace MaPSetup.Tests
{
    public class DbDialogTests : TestEnv
    {
        /// <summary>
        /// Returns what tbResult shows after construction: the input rebuilt in the platform's form
        /// with the password masked.
        /// </summary>
        private static string Built(string platforma, string cs)
        {
            using (CsPopUpSimple dialog = new CsPopUpSimple(platforma, cs, true))
                return Field<TextBox>(dialog, "tbResult").Text;
        }

        [Fact]
        public void The_ODBC_route_tests_the_DSN_and_returns_the_string_only_after_a_pass()
        {
            string dir = NewDir();
            File.WriteAllText(Path.Combine(dir, "odbc.ini"), $"[MaPTest]\nDriver=SQLite3\nDatabase={Path.Combine(dir, "test.db")}\n");
            // ODBCINI points the ODBC driver manager at this file, so DSN MaPTest resolves to a
            // SQLite database in the temp folder.
            Environment.SetEnvironmentVariable("ODBCINI", Path.Combine(dir, "odbc.ini"));
            MpsGlobals.isAs = true;

            using (CsPopUpSimple dialog = new CsPopUpSimple("ODBC", "DSN=Nic;UID=u", true))
            {
                // The method's string parameter is passed by reference, so the array lets
                // reflection hand back the message written into it.
                object[] args = { null };
                // DSN Nic is not in odbc.ini, so the check fails, reports "not found" and leaves
                // Result empty.
                Assert.False((bool)Call(dialog, "ZkontrolujConnectionString", args));
                Assert.Contains("not found", (string)args[0]);
                Assert.Equal("", CsPopUpSimple.Result.ConnectionString);
            }
            // The password arrives coded between markers. After a passing check, Submit stores it
            // decoded, with the keys recased to Dsn, Uid and Pwd.
            using (CsPopUpSimple dialog = new CsPopUpSimple("ODBC", "DSN=MaPTest;UID=u;PWD=!!!GALVANOR1!!!" + Encryptor.CodePassword("tajne", 22, 52, true) + "!!!GALVANOR2!!!", true))
            {
                object[] args = { null };
                Assert.True((bool)Call(dialog, "ZkontrolujConnectionString", args));
                Assert.StartsWith("Verze serveru: 3.", (string)args[0]);
                Click(dialog, "btnSubmit_Click");
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
                Assert.Equal("Dsn=MaPTest;Uid=u;Pwd=tajne", CsPopUpSimple.Result.ConnectionString);
                Assert.Equal(EPlatforma.ODBC, CsPopUpSimple.Result.Platforma);
                Assert.Equal("System.Data.Odbc", CsPopUpSimple.Result.Provider);
            }
        }

        [Fact]
        public void Each_platform_builds_its_string_with_the_password_masked()
        {
            MpsGlobals.isAs = true;
            // Keys are rewritten per platform: for MS SQL, Server becomes Data Source and Database
            // becomes Initial Catalog; for Oracle, yes becomes True.
            Assert.Equal("Data Source=srv;Initial Catalog=mzdy;User ID=sa;Password=*****", Built("MS SQL", "Server=srv;Database=mzdy;User ID=sa;Password=tajne"));
            Assert.Equal("Data Source=tns;Integrated Security=True", Built("Oracle", "Data Source=tns;Integrated Security=yes"));
            // Without IBM's provider Informix goes through an ODBC DSN, with its locale.
            Assert.Equal("Dsn=ifx;Uid=sa;Pwd=*****;CLIENT_LOCALE=cs_cz.CP1250;DB_LOCALE=cs_cz.CP1250", Built("Informix", "DSN=ifx;UID=sa;PWD=tajne"));
            Assert.Equal("Dsn=MaPDemo;Trusted_Connection=yes", Built("ODBC", "DSN=MaPDemo;Integrated Security=SSPI"));
        }
    }
}
