/*
 * Shows a dialog where the user picks a database platform and fills in server, database or DSN,
 * credentials and extra parameters, and turns them into a connection string. The constructor
 * parses an incoming connection string into the controls and sets up the provider through
 * ChangePlatforma. It then sets _initialized, so every later edit event calls
 * VytvorConnectionString. That method builds the string into _tmp_result with the builder that
 * matches the provider or platform, and toMakeSubmitEnabled shows a masked copy. Test and Submit
 * both open a real connection through DbProviderFactories, and only a successful Submit copies
 * _tmp_result into the static Result.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;
using MaPSetup.CodeBehind.Classes;
using MaPSetup.CodeBehind.Enums;

namespace MaPSetup.GUI.PopUps
{
    /// <summary>
    /// Derives from SettingsExtendedForm; the constructor hides its btnSetting, and
    /// InitializeComponent keeps that button above panel1 in the z-order.
    /// </summary>
    public class CsPopUpSimple : MaPSetup.GUI.Base.SettingsExtendedForm
    {
        /// <summary>
        /// Shared output that the caller reads after the dialog closes. Each constructor call
        /// resets it to an empty ODBC entry, and only a successful submit fills it, so a cancelled
        /// dialog leaves it empty.
        /// </summary>
        public static DbCfg Result;
        /// <summary>
        /// Working copy of platform, provider and connection string that every edit rewrites; it
        /// reaches Result only through btnSubmit_Click.
        /// </summary>
        private DbCfg _tmp_result;
        /// <summary>
        /// Stays false while the constructor fills the controls, so the TextChanged handlers and
        /// the platform combo do not rebuild the string from half-filled fields.
        /// </summary>
        private bool _initialized = false;
        /// <summary>
        /// Checked once in the constructor; decides whether Informix on AS or WK uses the IBM
        /// provider or falls back to System.Data.Odbc.
        /// </summary>
        private bool _isNetInformixIBMProviderInstalled;
        private Assembly _ifxAsm;

        private IContainer components;
        private Label lb_server;
        private Panel panel1;
        private Label label5;
        private Label lb_odbc_dsn;
        private Label lb_parms;
        private Label lb_database;
        private TextBox tbResult;
        private TextBox tb_parms;
        private TextBox tb_database;
        private TextBox tb_server;
        private Label lb_pwd;
        private Label lb_user;
        private TextBox tb_pwd;
        private TextBox tb_user;
        private ComboBox comboODBC;
        private Button btnCancel;
        private Button btnSubmit;
        private Button btnTest;
        private Button btnODBC;
        private Label lb_platforma;
        private ComboBox comboPlatformaDB;
        private Label lblTypPlatformy;
        private Label lblInfoOTrvani;
        private CheckBox cbWindowsOverovani;
        private TextBox tb_Provider;
        private Label lb_Provider;

        /// <summary>
        /// Contructor, vstup je CSCUST ve tvaru ODBC=xxx; UID=xxx; PWD=xxx
        /// </summary>
        public CsPopUpSimple(string platforma, string cs, bool enable_platforma_change)
        {
            try
            {
                InitializeComponent();

                //
                //pokud nainstalovan provider IBM.Data.Informix, je nutno ho pouzit na adresovani Informixu, jinak se pripojuji pomoci system.Data.Odbc
                //
                _isNetInformixIBMProviderInstalled = isNetInformixIBMProviderInstalled();


                // Result is static, so it is cleared here to keep a value from an earlier dialog
                // from surviving a cancel.
                Result.ConnectionString = "";
                Result.Platforma = EPlatforma.ODBC;


                // Names not listed, such as a lower-case "oracle", hit default and leave
                // _tmp_result.Platforma unchanged; an empty name means Microsoft SQL.
                switch (platforma)
                {
                    case "Oracle":
                    case "ORACLE":
                        _tmp_result.Platforma = EPlatforma.Oracle;
                        break;
                    case "Informix":
                        _tmp_result.Platforma = EPlatforma.Informix;
                        break;
                    case "MS SQL":
                    case "Microsoft SQL":
                    case "":
                        _tmp_result.Platforma = EPlatforma.MicrosoftSql;
                        break;
                    case "ODBC":
                        _tmp_result.Platforma = EPlatforma.ODBC;
                        break;
                    default:
                        break;
                }

                //
                //pokud je zapnuta možnost na změnu platformy (na WebKruhu), což je zrejme instalace noveho serveru, je list platforem neomezen ...
                //ale pokud se jedná o UPGRADE, komponenta dostane urcitou platformu a nemuze se to menit (hrozilo by zniceni databaze)
                //
                if (enable_platforma_change == true)
                {
                    lblTypPlatformy.Visible = false;
                    comboPlatformaDB.Visible = true;


                    ComboboxItem micro = new ComboboxItem();
                    micro.Text = "Microsoft SQL";
                    micro.Value = EPlatforma.MicrosoftSql;

                    ComboboxItem oracle = new ComboboxItem();
                    oracle.Text = "ORACLE";
                    oracle.Value = EPlatforma.Oracle;

                    ComboboxItem informix = new ComboboxItem();
                    informix.Text = "Informix";
                    informix.Value = EPlatforma.Informix;

                    ComboboxItem odbc = new ComboboxItem();
                    odbc.Text = "ODBC";
                    odbc.Value = EPlatforma.ODBC;
                    

                    comboPlatformaDB.Items.Add(micro);
                    comboPlatformaDB.Items.Add(oracle);
                    comboPlatformaDB.Items.Add(informix);
                    comboPlatformaDB.Items.Add(odbc);


                    // Setting SelectedItem raises SelectedIndexChanged, which copies the platform
                    // back into _tmp_result but skips ChangePlatforma because _initialized is
                    // still false.
                    switch (_tmp_result.Platforma)
                    {
                        case EPlatforma.Oracle:
                            comboPlatformaDB.SelectedItem = oracle;
                            break;
                        case EPlatforma.Informix:
                            comboPlatformaDB.SelectedItem = informix;
                            break;
                        case EPlatforma.ODBC:
                            comboPlatformaDB.SelectedItem = odbc;
                            break;
                        case EPlatforma.MicrosoftSql:
                        default:
                            comboPlatformaDB.SelectedItem = micro;
                            break;
                    }

                }
                else
                {
                    comboPlatformaDB.Visible = false;
                    lblTypPlatformy.Visible = true;
                    // When the platform is locked, the label shows the name exactly as passed in,
                    // not the mapped enum value.
                    lblTypPlatformy.Text = platforma.ToString();
                }

                btnSetting.Hide();
                // Submit stays disabled until toMakeSubmitEnabled sees a non-blank built string.
                btnSubmit.Enabled = false;

                // naplneni comboboxu z ODBC.
                GetOdbcStrings();
                // Runs before parsing, so values from cs override the server name it fills in for
                // Microsoft SQL or Informix, and parsed extra parameters are appended after the
                // Informix locale it puts into tb_parms.
                ChangePlatforma();

                //
                //rozparsovat vstupní connection string, pokud došlo z konstruktoru
                //
                if (cs != null)
                {
                    // Parsing is a plain split, so a value that itself contains '=' or ';'
                    // produces a piece of another length and is dropped. Example:
                    // "UID=adm;PWD=x;Timeout=30" fills user and password and leaves "Timeout=30"
                    // in tb_parms.
                    string[] pairs = cs.Split(';');
                    foreach (string pair in pairs)
                    {
                        string[] para = pair.Split('=');

                        //if para.length <> 2, máme zřejmě na vstupu text bez formátu "a=b", tak to nijak neanalyzujeme:
                        if (para.Length == 2)
                        {
                            // The key is upper-cased only for matching; the original spelling in
                            // para[0] is what gets copied into tb_parms.
                            string key = para[0].ToUpper().Trim();
                            string val = para[1].Trim();


                            if (key == "INTEGRATED SECURITY")
                            {
                                if (val.ToUpper() == "TRUE" || val.ToUpper() == "SSPI" || val.ToUpper() == "YES")
                                {
                                    cbWindowsOverovani.Checked = true;
                                }
                                else
                                {
                                    cbWindowsOverovani.Checked = false;
                                }
                            }
                            else if (key == "DATA SOURCE" || key == "SERVER")
                            {
                                tb_server.Text = val;
                            }
                            else if (key == "INITIAL CATALOG" || key == "DATABASE")
                            {
                                tb_database.Text = val;
                            }
                            else if (key == "DSN")                      //pro ODBC, ktere ale nemam na TK
                            {
                                comboODBC.Text = val;
                            }
                            else if (key == "USER ID" || key == "UID")
                            {
                                tb_user.Text = val;
                            }
                            else if (key == "PASSWORD" || key == "PWD")
                            {
                                // The stored password goes through
                                // ConnectionStringSecured.DecodePassword before it is shown in the
                                // box.
                                tb_pwd.Text = ConnectionStringSecured.DecodePassword(val);
                            }
                            else
                            {
                                // Unrecognised pairs are joined with ';' so tb_parms stays in
                                // key=value;key=value form, ready for toMakeSubmitEnabled to
                                // append.
                                if (tb_parms.Text.Length > 0)
                                {
                                    tb_parms.Text += ";";
                                }
                                tb_parms.Text += para[0] + "=" + val;
                            }
                        }
                    }
                }
                _initialized = true;        //od ted jiz lze volat funkci pro vytvoreni connection stringu
                VytvorConnectionString();   //a jeji prvni vyvolání z konstruktoru
            }
            catch (Exception ex)
            {
                // Any failure during setup is reported through MpsGlobals.Error and the
                // constructor returns normally, leaving the controls as far as they were filled.
                MpsGlobals.Error(ex);
            }
        }

        /// <summary>
        /// Every edit rebuilds the whole string.
        /// </summary>
        private void tb_server_TextChanged(object sender, EventArgs e)
        {
            VytvorConnectionString();
        }
        private void tb_database_TextChanged(object sender, EventArgs e)
        {
            VytvorConnectionString();
        }
        private void tb_user_TextChanged(object sender, EventArgs e)
        {
            VytvorConnectionString();
        }
        private void tb_pwd_TextChanged(object sender, EventArgs e)
        {
            VytvorConnectionString();
        }
        private void tb_parms_TextChanged(object sender, EventArgs e)
        {
            VytvorConnectionString();
        }


        /// <summary>
        /// Scans every provider factory registered with DbProviderFactories and returns true if any
        /// has the invariant name IBM.Data.Informix.
        /// </summary>
        private bool isNetInformixIBMProviderInstalled()
        {
            bool found = false;

            System.Data.DataTable providers_list = DbProviderFactories.GetFactoryClasses();
            foreach (System.Data.DataRow provider in providers_list.Rows)
            {
                if (provider["InvariantName"].ToString() == "IBM.Data.Informix") found = true;
            }

            return found;
        }

        private bool isOdbcProvider(string provider)
        {
            if (provider == "System.Data.Odbc" || provider == "ODBC") return true;

            return false;
        }
        /// <summary>
        /// Maps the current platform to a provider invariant name. On AS or WK this is SqlClient,
        /// OracleClient, IBM Informix when installed (otherwise Odbc), and Odbc for ODBC. The TK
        /// check runs afterwards and overrides with "I10" or "ODBC". With none of the three flags
        /// set, the result is an empty string.
        /// </summary>
        private string dbProviderDlePlatformy()
        {
            string provider = "";

            if (MpsGlobals.isAs || MpsGlobals.isWk)
            {
                switch (_tmp_result.Platforma)
                {
                    case EPlatforma.MicrosoftSql:
                        provider = "System.Data.SqlClient";
                        break;
                    case EPlatforma.Oracle:
                        provider = "System.Data.OracleClient";
                        break;
                    case EPlatforma.Informix:
                        if (_isNetInformixIBMProviderInstalled)
                            provider = "IBM.Data.Informix";
                        else
                            provider = "System.Data.Odbc";
                        break;
                    default:
                        provider = "System.Data.Odbc";
                        break;
                }
            }

            if (MpsGlobals.isTk)
            {
                //#tk
                //providery zatim na TK nepouzivame. zadame natvrdo: I10 pro informix, a "ODBC" pro ostatni
                if (_tmp_result.Platforma == EPlatforma.Informix)
                    provider = "I10";
                else
                    provider = "ODBC";
            }

            return provider;
        }

        /// <summary>
        /// Funkce vytvoří connection string dle vyplněných textBoxů
        /// </summary>
        /// <returns></returns>
        private void VytvorConnectionString()
        {
            if (!_initialized) return;

            try
            {

                // The provider is checked before the platform, so Informix without the IBM
                // provider and every non-Informix platform on TK are built as DSN strings with
                // Dsn, then Trusted_Connection or Uid and Pwd.
                if (isOdbcProvider(_tmp_result.Provider))
                {
                    // With no DSN text nothing is rebuilt, and the previous string and Submit
                    // state remain.
                    if (!string.IsNullOrEmpty(comboODBC.Text))
                    {
                        var sb = new System.Data.Odbc.OdbcConnectionStringBuilder();
                        sb["Dsn"] = comboODBC.Text;
                        if (cbWindowsOverovani.Checked)
                        {
                            sb["Trusted_Connection"] = "yes";
                        }
                        else
                        {
                            if(!string.IsNullOrEmpty(tb_user.Text)) sb["Uid"] = tb_user.Text;
                            if (!string.IsNullOrEmpty(tb_pwd.Text)) sb["Pwd"] = tb_pwd.Text;
                        }

                        _tmp_result.ConnectionString = sb.ConnectionString;
                        toMakeSubmitEnabled();
                    }
                }
                else if (_tmp_result.Platforma == EPlatforma.MicrosoftSql)
                {
                    //
                    //udelat builder.
                    var sb = new System.Data.SqlClient.SqlConnectionStringBuilder();
                    // Empty fields are left out of the builder rather than written as empty keys.
                    if (!string.IsNullOrEmpty(tb_server.Text)) sb.DataSource = tb_server.Text;
                    if (!string.IsNullOrEmpty(tb_database.Text)) sb.InitialCatalog = tb_database.Text;
                    if (cbWindowsOverovani.Checked)
                    {
                        sb.IntegratedSecurity = true;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(tb_user.Text)) sb.UserID = tb_user.Text;
                        if (!string.IsNullOrEmpty(tb_pwd.Text)) sb.Password = tb_pwd.Text;
                    }

                    _tmp_result.ConnectionString = sb.ConnectionString;
                    toMakeSubmitEnabled();
                }
                else if (_tmp_result.Platforma == EPlatforma.Oracle)
                {
                    //
                    //builder
                    var sb = new System.Data.OracleClient.OracleConnectionStringBuilder();
                    // Oracle uses only the TNS name from tb_server; ChangePlatforma hides the
                    // database box for it and it is not read here.
                    if (!string.IsNullOrEmpty(tb_server.Text)) sb.DataSource = tb_server.Text;
                    if (cbWindowsOverovani.Checked)
                    {
                        sb.IntegratedSecurity = true;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(tb_user.Text)) sb.UserID = tb_user.Text;
                        if (!string.IsNullOrEmpty(tb_pwd.Text)) sb.Password = tb_pwd.Text;
                    }

                    _tmp_result.ConnectionString = sb.ConnectionString;
                    toMakeSubmitEnabled();
                }
                else if (_tmp_result.Platforma == EPlatforma.Informix)
                {
                    //
                    //builder
                    var sb = new System.Data.Common.DbConnectionStringBuilder();
                    // Informix uses the generic builder, so the key names are written literally.
                    // Windows authentication is not offered here because ChangePlatforma hides and
                    // unchecks it.
                    if (!string.IsNullOrEmpty(tb_server.Text)) sb["Server"] = tb_server.Text;
                    if (!string.IsNullOrEmpty(tb_database.Text)) sb["Database"] = tb_database.Text;
                    if (!string.IsNullOrEmpty(tb_user.Text)) sb["User Id"] = tb_user.Text;
                    if (!string.IsNullOrEmpty(tb_pwd.Text)) sb["Password"] = tb_pwd.Text;

                    _tmp_result.ConnectionString = sb.ConnectionString;
                    toMakeSubmitEnabled();
                }
            }
            catch(Exception ex)
            {
                MpsGlobals.Error(ex);
            }
        }


        private void btnTest_Click(object sender, EventArgs e)
        {
            try
            {
                lblInfoOTrvani.Visible = true;
                // Refresh repaints the label now, because the test below blocks the UI thread
                // until the connection attempt ends.
                lblInfoOTrvani.Refresh();

                Cursor kurzor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;


                // Rebuilds first so the test uses exactly what the controls show, even if no
                // change event fired, such as for text typed into the DSN combo.
                VytvorConnectionString();

                string err;
                if (ZkontrolujConnectionString(out err))
                {
                    // The cursor is restored before the message box in both branches so the wait
                    // cursor does not stay over the modal box.
                    Cursor.Current = kurzor;
                    MessageBox.Show("OK. " + err, "Výsledek testu připojení", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    Cursor.Current = kurzor;
                    MessageBox.Show("Neúspěšné: " + err, "Výsledek testu připojení", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            catch (Exception ex)
            {
                MpsGlobals.Error(ex);
            }
        }

        /// <summary>
        /// Test platnosti connection stringu: otevreni spojeni pres DbProviderFactory.
        /// </summary>
        /// <param name="err">Navratovy parametr s verzi serveru nebo chybou</param>
        /// <returns></returns>
        private bool ZkontrolujConnectionString(out string err)
        {
            bool fRes = false;
            err = "";
            try
            {
                //test, zda databaze existuje
                //stringy ukazujici na tk otestovat pres ODBC nepujdou, a zapocneme toto je jen vzdy jakesi kontrola sirsiho rozsahu, testujeme v ramci moznosti. TK se overi pozdeji pri je inicializaci
                string provider = _tmp_result.Provider;
                // On TK an I10 string is not opened here and counts as passed with an empty
                // message. The ODBC alias is turned into the real invariant name that GetFactory
                // requires.
                if (MpsGlobals.isTk && provider == "I10") return true;
                if (MpsGlobals.isTk && provider == "ODBC") provider = "System.Data.Odbc";
                
                // GetFactory throws for an unregistered name; the catch turns that, like a failed
                // Open, into false with the exception message in err.
                DbProviderFactory dbFactory = DbProviderFactories.GetFactory(provider);

                if (dbFactory != null)
                {
                    using (DbConnection dbConnection = dbFactory.CreateConnection())
                    {
                        dbConnection.ConnectionString = _tmp_result.ConnectionString;
                        dbConnection.Open();
                        // On success err carries the server version, which btnTest_Click shows
                        // after "OK.".
                        err = $"Verze serveru: {dbConnection.ServerVersion}";
                        dbConnection.Close();
                    }
                    fRes = true;
                }
            }
            catch (Exception ex)
            {
                err = ex.Message;
                fRes = false;
            }

            return fRes;
        }

        private void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
            lblInfoOTrvani.Visible = true;
            lblInfoOTrvani.Refresh();

            VytvorConnectionString();

            string err;
            if (ZkontrolujConnectionString(out err))
            {
                // Only a passing test copies the working values into the static Result; on failure
                // the dialog stays open for corrections.
                Result.ConnectionString = _tmp_result.ConnectionString;
                Result.Platforma = _tmp_result.Platforma;
                Result.Provider = _tmp_result.Provider;
                // Setting DialogResult reports OK to a ShowDialog caller; Close then ends the
                // dialog.
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                MessageBox.Show("Neúspěšné: " + err, "Výsledek testu připojení", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

            }
            catch (Exception ex)
            {
                MpsGlobals.Error(ex);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // btnCancel also carries DialogResult.Cancel from the designer, so the caller sees a
            // cancel and Result keeps the empty value set by the constructor.
            Close();
        }

        private void comboPlatformaDB_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The cast relies on every item being a ComboboxItem, which holds because only the
            // constructor fills this combo.
            ComboboxItem selectedComboboxItem = (ComboboxItem)((ComboBox)sender).SelectedItem;
            _tmp_result.Platforma = (EPlatforma)selectedComboboxItem.Value;
            if (_initialized)
            {
                ChangePlatforma();
            }
        }

        private void comboPlatformaDB_TextChanged(object sender, EventArgs e)
        {
        }

        private void comboODBC_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only picking a listed DSN rebuilds here; typed text has no handler of its own and is
            // read by the next rebuild from another edit, Test or Submit.
            VytvorConnectionString();
        }



        /// <summary>
        /// Naplni comboODBC mozne hodnoty ODBC DSN z regitryr
        /// </summary>
        private void GetOdbcStrings()
        {
            // Clears first so a reload after the ODBC administrator closes does not duplicate
            // entries; each DSN name serves as both text and value.
            comboODBC.Items.Clear();

            string[] odbcstr = RegistrMaPSetup.GetOdbcStrings();
            foreach (string str in odbcstr)
            {
                ComboboxItem cmbitem = new ComboboxItem();
                cmbitem.Text = str;
                cmbitem.Value = str;
                comboODBC.Items.Add(cmbitem);
            }

        }

        private void btnODBC_Click(object sender, EventArgs e)
        {
            string odbc_console;
            // On a 64-bit OS the SysWOW64 copy of the ODBC administrator is started, on a 32-bit
            // OS the System32 one.
            if (Environment.Is64BitOperatingSystem == true)
                odbc_console = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + @"\SysWOW64\ODBCAD32.EXE";
            else
                odbc_console = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + @"\System32\ODBCAD32.EXE";
                        
            ProcessStartInfo pinfo = new ProcessStartInfo(odbc_console);
            Process pr = System.Diagnostics.Process.Start(pinfo);
            // Waits for the administrator to close, blocking this dialog, so the list reloaded
            // below includes any new DSN; Process.Start can return null, hence the null check.
            pr?.WaitForExit();

            // naplneni comboboxu z ODBC.
            GetOdbcStrings();
        }


        /// <summary>
        /// Called at the end of each successful build. The masked text comes from
        /// ConnectionStringSecured.Hvezdicky, and extra parameters are appended to both the real
        /// and the shown string. Because VytvorConnectionString starts from a fresh builder each
        /// time, the parameters are added once per build rather than piling up. Example: a built
        /// "Data Source=srv" with tb_parms "Timeout=30" becomes "Data Source=srv;Timeout=30".
        /// </summary>
        private void toMakeSubmitEnabled()
        {
            //vrat hodnoty s hvezdickama zpatky
            ConnectionStringSecured cs = new ConnectionStringSecured(_tmp_result.ConnectionString);
            tbResult.Text = cs.Hvezdicky;
            
            if (!string.IsNullOrEmpty(tb_parms.Text))
            {
                _tmp_result.ConnectionString = _tmp_result.ConnectionString + ";" + tb_parms.Text;
                tbResult.Text = tbResult.Text + ";" + tb_parms.Text;
            }

            // Submit is enabled whenever the shown string is non-blank; the connection itself is
            // tested only on submit.
            btnSubmit.Enabled = tbResult.Text.Trim().Length > 0;
        }

        /// <summary>
        /// Adapts the dialog to _tmp_result.Platforma by choosing the provider, showing the fields
        /// that platform uses and prefilling server and parameters. It does not call
        /// VytvorConnectionString itself; the string is rebuilt through the TextChanged and
        /// CheckedChanged events its assignments raise.
        /// </summary>
        private void ChangePlatforma()
        {
            _tmp_result.Provider = dbProviderDlePlatformy();
            tb_Provider.Text = _tmp_result.Provider;

            if (_tmp_result.Platforma == EPlatforma.MicrosoftSql || _tmp_result.Platforma == EPlatforma.Oracle)
            {
                cbWindowsOverovani.Visible = true;
            }
            else
            {
                cbWindowsOverovani.Visible = false;
                // Unchecking raises CheckedChanged, which shows the user and password boxes again
                // for platforms without Windows authentication.
                cbWindowsOverovani.Checked = false;
            }

            // An ODBC provider swaps the server and database boxes for the DSN combo and the
            // button that opens the ODBC administrator.
            if (isOdbcProvider(_tmp_result.Provider))
            {
                lb_server.Visible = false;
                tb_server.Visible = false;
                lb_database.Visible = false;
                tb_database.Visible = false;
                lb_odbc_dsn.Visible = true;
                comboODBC.Visible = true;
                btnODBC.Visible = true;
                
            }
            else
            {
                lb_server.Visible = true;
                tb_server.Visible = true;
                lb_database.Visible = true;
                tb_database.Visible = true;
                lb_odbc_dsn.Visible = false;
                comboODBC.Visible = false;
                btnODBC.Visible = false;
            }

            // Runs after the ODBC block, so for Oracle with a non-ODBC provider the database box
            // is hidden again and the server box is relabelled.
            if (_tmp_result.Platforma == EPlatforma.Oracle)
            {
                lb_server.Text = "TNS Name";
                lb_database.Visible = false;
                tb_database.Visible = false;
            }
            else
            {
                lb_server.Text = "Server";
            }

            if (_tmp_result.Platforma == EPlatforma.MicrosoftSql)
            {
                // Overwrites any server typed earlier with the first local SQL Server instance, or
                // with an empty string if none is found.
                tb_server.Text = MsSqlGetLocalServerName();
            }

            if (_tmp_result.Platforma == EPlatforma.Informix)
            {
                tb_server.Text = IfxGetEnvKey("INFORMIXSERVER");
                // Choosing Informix replaces the whole of tb_parms with this locale pair,
                // discarding any other extras already there.
                tb_parms.Text = @"CLIENT_LOCALE=cs_cz.CP1250;DB_LOCALE=cs_cz.CP1250";
            }
            else if (tb_parms.Text == @"CLIENT_LOCALE=cs_cz.CP1250;DB_LOCALE=cs_cz.CP1250")
            {
                // The Informix locale is dropped again when another platform is chosen.
                tb_parms.Text = "";
            }

        }


        private string IfxGetEnvKey(string envstr)
        {
            // Takes the value from the process environment first and from the registry key only as
            // a fallback; returns null if neither has it or the key is missing.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Informix\Environment");

            string retVal = Environment.GetEnvironmentVariable(envstr);
            retVal = retVal ?? (string)regKey?.GetValue(envstr);

            regKey?.Close();

            return retVal;
        }

        /// <summary>
        /// Builds a local instance name from the SQL Server instance list in the registry, using
        /// the 64-bit view on a 64-bit OS so a 32-bit process still sees it. Only the first value
        /// name is used: an instance named SQLEXPRESS gives ".\SQLEXPRESS". With no key or no
        /// values the result is an empty string.
        /// </summary>
        private string MsSqlGetLocalServerName()
        {
            string instance = ".";

            RegistryView regView = (Environment.Is64BitOperatingSystem) ? RegistryView.Registry64 : RegistryView.Registry32;

            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, regView))
            using (RegistryKey instanceKey = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL", false))
            {
                if (instanceKey != null)
                {
                    foreach (var instanceName in instanceKey.GetValueNames())
                    {
                        return instance + "\\" + instanceName;
                    }
                }
            }

            return "";
        }

        private void cbWindowsOverovani_CheckedChanged(object sender, EventArgs e)
        {
            // Hiding the boxes does not clear them; the builders skip user and password while the
            // box is checked, and the values return if it is unchecked.
            if (cbWindowsOverovani.Checked)
            {
                lb_user.Visible = false;
                lb_pwd.Visible = false;
                tb_user.Visible = false;
                tb_pwd.Visible = false;
            }
            else
            {
                lb_user.Visible = true;
                lb_pwd.Visible = true;
                tb_user.Visible = true;
                tb_pwd.Visible = true;
            }

            VytvorConnectionString();
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the designer container's components, if any, before the base form disposes
            // itself.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls inside panel1 and wires the TextChanged, CheckedChanged,
        /// SelectedIndexChanged and Click handlers that drive the rebuilds. The password box masks
        /// its input and accepts at most 20 characters, and the result and provider boxes are
        /// read-only.
        /// </summary>
        private void InitializeComponent()
        {
            this.lb_server = new Label();
            this.panel1 = new Panel();
            this.tb_Provider = new TextBox();
            this.lb_Provider = new Label();
            this.cbWindowsOverovani = new CheckBox();
            this.lblInfoOTrvani = new Label();
            this.lblTypPlatformy = new Label();
            this.comboPlatformaDB = new ComboBox();
            this.lb_platforma = new Label();
            this.btnCancel = new Button();
            this.btnSubmit = new Button();
            this.btnTest = new Button();
            this.btnODBC = new Button();
            this.lb_pwd = new Label();
            this.lb_user = new Label();
            this.tb_pwd = new TextBox();
            this.tb_user = new TextBox();
            this.comboODBC = new ComboBox();
            this.tbResult = new TextBox();
            this.tb_parms = new TextBox();
            this.tb_database = new TextBox();
            this.tb_server = new TextBox();
            this.label5 = new Label();
            this.lb_odbc_dsn = new Label();
            this.lb_parms = new Label();
            this.lb_database = new Label();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lb_server
            // 
            this.lb_server.AutoSize = true;
            this.lb_server.ForeColor = Color.White;
            this.lb_server.Location = new Point(24, 79);
            this.lb_server.Name = "lb_server";
            this.lb_server.Size = new Size(38, 13);
            this.lb_server.TabIndex = 18;
            this.lb_server.Text = "Server";
            // 
            // panel1
            // 
            this.panel1.BackColor = Color.Transparent;
            this.panel1.Controls.Add(this.tb_Provider);
            this.panel1.Controls.Add(this.lb_Provider);
            this.panel1.Controls.Add(this.cbWindowsOverovani);
            this.panel1.Controls.Add(this.lblInfoOTrvani);
            this.panel1.Controls.Add(this.lblTypPlatformy);
            this.panel1.Controls.Add(this.comboPlatformaDB);
            this.panel1.Controls.Add(this.lb_platforma);
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Controls.Add(this.btnSubmit);
            this.panel1.Controls.Add(this.btnTest);
            this.panel1.Controls.Add(this.btnODBC);
            this.panel1.Controls.Add(this.lb_pwd);
            this.panel1.Controls.Add(this.lb_user);
            this.panel1.Controls.Add(this.tb_pwd);
            this.panel1.Controls.Add(this.tb_user);
            this.panel1.Controls.Add(this.comboODBC);
            this.panel1.Controls.Add(this.tbResult);
            this.panel1.Controls.Add(this.tb_parms);
            this.panel1.Controls.Add(this.tb_database);
            this.panel1.Controls.Add(this.tb_server);
            this.panel1.Controls.Add(this.label5);
            this.panel1.Controls.Add(this.lb_odbc_dsn);
            this.panel1.Controls.Add(this.lb_parms);
            this.panel1.Controls.Add(this.lb_database);
            this.panel1.Controls.Add(this.lb_server);
            this.panel1.Location = new Point(29, 64);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(711, 384);
            this.panel1.TabIndex = 2;
            // 
            // tb_Provider
            // 
            this.tb_Provider.BackColor = SystemColors.ActiveBorder;
            this.tb_Provider.BorderStyle = BorderStyle.FixedSingle;
            this.tb_Provider.Location = new Point(129, 41);
            this.tb_Provider.Name = "tb_Provider";
            this.tb_Provider.ReadOnly = true;
            this.tb_Provider.Size = new Size(579, 20);
            this.tb_Provider.TabIndex = 27;
            // 
            // lb_Provider
            // 
            this.lb_Provider.AutoSize = true;
            this.lb_Provider.ForeColor = Color.White;
            this.lb_Provider.Location = new Point(24, 44);
            this.lb_Provider.Name = "lb_Provider";
            this.lb_Provider.Size = new Size(46, 13);
            this.lb_Provider.TabIndex = 26;
            this.lb_Provider.Text = "Provider";
            // 
            // cbWindowsOverovani
            // 
            this.cbWindowsOverovani.AutoSize = true;
            this.cbWindowsOverovani.ForeColor = Color.White;
            this.cbWindowsOverovani.Location = new Point(22, 135);
            this.cbWindowsOverovani.Name = "cbWindowsOverovani";
            this.cbWindowsOverovani.RightToLeft = RightToLeft.Yes;
            this.cbWindowsOverovani.Size = new Size(123, 17);
            this.cbWindowsOverovani.TabIndex = 25;
            this.cbWindowsOverovani.Text = "Windows ověřování";
            this.cbWindowsOverovani.UseVisualStyleBackColor = true;
            this.cbWindowsOverovani.CheckedChanged += new EventHandler(this.cbWindowsOverovani_CheckedChanged);
            // 
            // lblInfoOTrvani
            // 
            this.lblInfoOTrvani.AutoSize = true;
            this.lblInfoOTrvani.ForeColor = Color.White;
            this.lblInfoOTrvani.Location = new Point(27, 306);
            this.lblInfoOTrvani.Name = "lblInfoOTrvani";
            this.lblInfoOTrvani.Size = new Size(0, 13);
            this.lblInfoOTrvani.TabIndex = 24;
            // 
            // lblTypPlatformy
            // 
            this.lblTypPlatformy.AutoSize = true;
            this.lblTypPlatformy.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.lblTypPlatformy.ForeColor = Color.White;
            this.lblTypPlatformy.Location = new Point(129, 19);
            this.lblTypPlatformy.Name = "lblTypPlatformy";
            this.lblTypPlatformy.Size = new Size(0, 13);
            this.lblTypPlatformy.TabIndex = 23;
            this.lblTypPlatformy.Visible = false;
            // 
            // comboPlatformaDB
            // 
            this.comboPlatformaDB.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboPlatformaDB.FormattingEnabled = true;
            this.comboPlatformaDB.Location = new Point(129, 16);
            this.comboPlatformaDB.Name = "comboPlatformaDB";
            this.comboPlatformaDB.Size = new Size(579, 21);
            this.comboPlatformaDB.TabIndex = 20;
            this.comboPlatformaDB.SelectedIndexChanged += new EventHandler(this.comboPlatformaDB_SelectedIndexChanged);
            this.comboPlatformaDB.TextChanged += new EventHandler(this.comboPlatformaDB_TextChanged);
            // 
            // lb_platforma
            // 
            this.lb_platforma.AutoSize = true;
            this.lb_platforma.ForeColor = Color.White;
            this.lb_platforma.Location = new Point(24, 19);
            this.lb_platforma.Name = "lb_platforma";
            this.lb_platforma.Size = new Size(51, 13);
            this.lb_platforma.TabIndex = 19;
            this.lb_platforma.Text = "Platforma";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(27, 346);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(93, 23);
            this.btnCancel.TabIndex = 8;
            this.btnCancel.Text = "Zrušit";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // btnSubmit
            // 
            this.btnSubmit.Location = new Point(615, 346);
            this.btnSubmit.Name = "btnSubmit";
            this.btnSubmit.Size = new Size(93, 23);
            this.btnSubmit.TabIndex = 7;
            this.btnSubmit.Text = "Potvrdit";
            this.btnSubmit.UseVisualStyleBackColor = true;
            this.btnSubmit.Click += new EventHandler(this.btnSubmit_Click);
            // 
            // btnTest
            // 
            this.btnTest.Location = new Point(515, 346);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new Size(93, 23);
            this.btnTest.TabIndex = 6;
            this.btnTest.Text = "Test";
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new EventHandler(this.btnTest_Click);
            // 
            // btnODBC
            // 
            this.btnODBC.Location = new Point(372, 89);
            this.btnODBC.Name = "btnODBC";
            this.btnODBC.Size = new Size(93, 23);
            this.btnODBC.TabIndex = 10;
            this.btnODBC.Text = "ODBC";
            this.btnODBC.UseVisualStyleBackColor = true;
            this.btnODBC.Click += new EventHandler(this.btnODBC_Click);
            // 
            // lb_pwd
            // 
            this.lb_pwd.AutoSize = true;
            this.lb_pwd.ForeColor = Color.White;
            this.lb_pwd.Location = new Point(24, 191);
            this.lb_pwd.Name = "lb_pwd";
            this.lb_pwd.Size = new Size(34, 13);
            this.lb_pwd.TabIndex = 15;
            this.lb_pwd.Text = "Heslo";
            // 
            // lb_user
            // 
            this.lb_user.AutoSize = true;
            this.lb_user.ForeColor = Color.White;
            this.lb_user.Location = new Point(24, 161);
            this.lb_user.Name = "lb_user";
            this.lb_user.Size = new Size(45, 13);
            this.lb_user.TabIndex = 16;
            this.lb_user.Text = "Uživatel";
            // 
            // tb_pwd
            // 
            this.tb_pwd.Location = new Point(129, 188);
            this.tb_pwd.MaxLength = 20;
            this.tb_pwd.Name = "tb_pwd";
            this.tb_pwd.Size = new Size(579, 20);
            this.tb_pwd.TabIndex = 4;
            this.tb_pwd.UseSystemPasswordChar = true;
            this.tb_pwd.TextChanged += new EventHandler(this.tb_pwd_TextChanged);
            // 
            // tb_user
            // 
            this.tb_user.Location = new Point(129, 158);
            this.tb_user.Name = "tb_user";
            this.tb_user.Size = new Size(579, 20);
            this.tb_user.TabIndex = 3;
            this.tb_user.TextChanged += new EventHandler(this.tb_user_TextChanged);
            // 
            // comboODBC
            // 
            this.comboODBC.FormattingEnabled = true;
            this.comboODBC.Location = new Point(129, 91);
            this.comboODBC.Name = "comboODBC";
            this.comboODBC.Size = new Size(237, 21);
            this.comboODBC.TabIndex = 9;
            this.comboODBC.SelectedIndexChanged += new EventHandler(this.comboODBC_SelectedIndexChanged);
            // 
            // tbResult
            // 
            this.tbResult.BackColor = SystemColors.ActiveBorder;
            this.tbResult.BorderStyle = BorderStyle.FixedSingle;
            this.tbResult.Location = new Point(27, 269);
            this.tbResult.Name = "tbResult";
            this.tbResult.ReadOnly = true;
            this.tbResult.Size = new Size(681, 20);
            this.tbResult.TabIndex = 11;
            // 
            // tb_parms
            // 
            this.tb_parms.Location = new Point(129, 218);
            this.tb_parms.Name = "tb_parms";
            this.tb_parms.Size = new Size(579, 20);
            this.tb_parms.TabIndex = 5;
            this.tb_parms.TextChanged += new EventHandler(this.tb_parms_TextChanged);
            // 
            // tb_database
            // 
            this.tb_database.Location = new Point(129, 106);
            this.tb_database.Name = "tb_database";
            this.tb_database.Size = new Size(579, 20);
            this.tb_database.TabIndex = 2;
            this.tb_database.TextChanged += new EventHandler(this.tb_database_TextChanged);
            // 
            // tb_server
            // 
            this.tb_server.Location = new Point(129, 76);
            this.tb_server.Name = "tb_server";
            this.tb_server.Size = new Size(579, 20);
            this.tb_server.TabIndex = 1;
            this.tb_server.TextChanged += new EventHandler(this.tb_server_TextChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.ForeColor = Color.White;
            this.label5.Location = new Point(24, 253);
            this.label5.Name = "label5";
            this.label5.Size = new Size(153, 13);
            this.label5.TabIndex = 12;
            this.label5.Text = "Sestavený připojovací řetězec";
            // 
            // lb_odbc_dsn
            // 
            this.lb_odbc_dsn.AutoSize = true;
            this.lb_odbc_dsn.ForeColor = Color.White;
            this.lb_odbc_dsn.Location = new Point(24, 94);
            this.lb_odbc_dsn.Name = "lb_odbc_dsn";
            this.lb_odbc_dsn.Size = new Size(63, 13);
            this.lb_odbc_dsn.TabIndex = 13;
            this.lb_odbc_dsn.Text = "ODBC DSN";
            // 
            // lb_parms
            // 
            this.lb_parms.AutoSize = true;
            this.lb_parms.ForeColor = Color.White;
            this.lb_parms.Location = new Point(24, 221);
            this.lb_parms.Name = "lb_parms";
            this.lb_parms.Size = new Size(81, 13);
            this.lb_parms.TabIndex = 14;
            this.lb_parms.Text = "Další parametry";
            // 
            // lb_database
            // 
            this.lb_database.AutoSize = true;
            this.lb_database.ForeColor = Color.White;
            this.lb_database.Location = new Point(24, 109);
            this.lb_database.Name = "lb_database";
            this.lb_database.Size = new Size(53, 13);
            this.lb_database.TabIndex = 17;
            this.lb_database.Text = "Databáze";
            // 
            // CsPopUpSimple
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(752, 460);
            this.Controls.Add(this.panel1);
            this.Name = "CsPopUpSimple";
            this.Text = "Nastavení přístupu do databáze";
            this.Controls.SetChildIndex(this.panel1, 0);
            this.Controls.SetChildIndex(this.btnSetting, 0);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
