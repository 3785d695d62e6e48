/*
 * Lets the user edit the list of application server instances (action, subfolder, path, DB
 * platform, connection string, autostart and TCP port) before the next setup step. On load, the
 * AsConfig list in MpsGlobals.asConfigList is bound to the grid through RebindDataGrid, so each
 * grid row is one AsConfig object, and adding an instance goes through the same list. Validation
 * (VerificateRow and VerificateAll) marks bad cells red. btnNext rebuilds the global list from the
 * grid rows and then opens Form4. Cells are looked up by column Name strings set in
 * FormAS3Expert_Load, so those names must stay in step with every handler.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MaPSetup.CodeBehind.Classes;
using System.IO;
using System.Drawing;
using MaPSetup.CodeBehind.Enums;
using MaPSetup.GUI.Base;
using MaPSetup.GUI.PopUps;

namespace MaPSetup.GUI.General
{
	public partial class FormAs3Expert : SettingsExtendedForm
	{
        /// <summary>
        /// The display strings must match the ones produced from EPlatforma in the connection
        /// string handlers, because VerificateRow rejects any platform value not in this list.
        /// </summary>
        readonly List<string> _enabled_platforms = new List<string>() { "MS SQL", "Oracle", "Informix", "ODBC" };
        /// <summary>
        /// These three texts are compared literally in many handlers and mapped to EAkce in
        /// btnNext_Click, so renaming one means changing every comparison.
        /// </summary>
        readonly List<string> _actions = new List<string>() { "Aktualizovat", "Instalovat", "Smazat" };
        
        public FormAs3Expert()
		{
			InitializeComponent();
            // The inherited settings button is disabled and hidden on this form.
            btnSetting.Enabled = false;
            btnSetting.Visible = false;
            Text = "MaPSetup - Konfigurátor AS - verze: " + Application.ProductVersion;
            // The window title gets the product version and, when running as administrator, an
            // extra marker.
            if (MpsGlobals.IsAdministrator() == true)
                Text += " [ Administrátor ] ";
		}

        /// <summary>
        /// Sealed pass-through override, so the Text assignments made in the constructor cannot
        /// reach a further override in a derived class.
        /// </summary>
        public sealed override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;
            }
        }

        private void FormAS3Expert_Load(object sender, EventArgs e)
        {
            // Turned off so that only the columns built below appear, instead of one column per
            // AsConfig property.
            dgvTabulka.AutoGenerateColumns = false;
            MpsGlobals.asConfigList = RegistrMaPSetup.GetAsConfigs();
            // With a shared root the per-row Path column is hidden further down, since every
            // instance then uses the same folder.
            bool isSharedRoot = AsInstalace.IsSharedRoot(MpsGlobals.asConfigList);

            // With no configured instances the root folder can still be chosen, so the browse
            // button is enabled and the default path is shown; otherwise the first instance's path
            // is shown and the button stays disabled.
            if (MpsGlobals.asConfigList.Count == 0)
            {
                btn_folder.Enabled = true;
                tb_path.Text = DefaultInstallPath();
            }
            else
            {
                tb_path.Text = MpsGlobals.asConfigList[0].Path;                
            }


            // Each DataPropertyName binds the column to the AsConfig property of that name; the
            // Name is what the handlers below use to find cells.
            DataGridViewComboBoxColumn column1 = new DataGridViewComboBoxColumn();
            column1.DataPropertyName = "AkceString";
            column1.Name = "Akce";
            column1.HeaderText = "Akce";
            column1.Width = 90;
            column1.DataSource = _actions;

            DataGridViewTextBoxColumn column2 = new DataGridViewTextBoxColumn();
            column2.DataPropertyName = "Path";
            column2.Name = "Path";
            column2.HeaderText = "Cesta";
            column2.Width = 266;
            // Hidden when all instances share one root folder.
            column2.Visible = !isSharedRoot;

            DataGridViewTextBoxColumn column6 = new DataGridViewTextBoxColumn();
            column6.DataPropertyName = "Name";
            column6.Name = "Name";
            column6.HeaderText = "Podsložka";
            column6.Width = 100;

            DataGridViewComboBoxColumn column3 = new DataGridViewComboBoxColumn();
            column3.DataPropertyName = "Platforma";
            column3.Name = "Platforma";
            column3.HeaderText = "DB platforma";
            column3.Width = 100;
            column3.DataSource = _enabled_platforms;

            DataGridViewTextBoxColumn column4 = new DataGridViewTextBoxColumn();
            column4.DataPropertyName = "ConnectionStringHesloSHvezdickama";
            column4.Name = "ConnectionStringHesloSHvezdickama";
            column4.HeaderText = "Připojovací řetězec k DB";
            column4.Width = 300;
            // Holds only the masked text; it is made read-only in RebindDataGrid and edited
            // through the popup opened in dgvTabulka_CellClick.
            column4.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            
            DataGridViewCheckBoxColumn column8 = new DataGridViewCheckBoxColumn();
            column8.DataPropertyName = "Auto";
            column8.Name = "Auto";
            column8.HeaderText = "Spouštět automaticky";
            column8.ToolTipText = "Automatické spuštění po startu Windows";
            column8.Width = 80;

            DataGridViewTextBoxColumn column9 = new DataGridViewTextBoxColumn();
            column9.DataPropertyName = "Port";
            column9.Name = "Port";
            column9.HeaderText = "TCP Port";
            column9.ToolTipText = "Síťový port webové služby AS";
            column9.Width = 70;
            column9.Visible = true;

            // Hidden column holding the encoded connection string; VerificateRow checks this
            // column, not the masked one.
            DataGridViewTextBoxColumn column5 = new DataGridViewTextBoxColumn();
            column5.DataPropertyName = "ConnectionString";
            column5.Name = "ConnectionString";
            column5.HeaderText = "ConnectionString";
            column5.Width = 111;
            column5.Visible = false;

            DataGridViewTextBoxColumn column7 = new DataGridViewTextBoxColumn();
            column7.DataPropertyName = "Provider";
            column7.Name = "Provider";
            column7.HeaderText = "DB Provider";
            column7.Width = 100;
            column7.Visible = false;
            
            // Column order on screen: action, subfolder, path, platform, masked connection string,
            // autostart, port; the last two are hidden.
            dgvTabulka.Columns.AddRange(new DataGridViewColumn[] { column1, column6, column2, column3, column4, column8, column9, column5, column7});
            
            // On a fresh install with no instances the add dialog opens at once; if it is
            // cancelled, RebindDataGrid is not called and the grid stays unbound and empty.
            if (MpsGlobals.asConfigList.Count == 0 && MpsGlobals.akce == EAkce.Instalace)
            {
                btn_add_Click(null, null);                
            }
            else
            {
                RebindDataGrid();
            }
            
        }

        private void RebindDataGrid()
        {
            // A new BindingSource is made on every call so the grid picks up items added to the
            // global list since the last bind.
            BindingSource bindingSource = new BindingSource();
            bindingSource.DataSource = MpsGlobals.asConfigList;
            dgvTabulka.DataSource = bindingSource;

            foreach (DataGridViewRow row in dgvTabulka.Rows)
            {
                // Only rows still waiting to be installed may change their path and subfolder;
                // existing instances keep their location.
                if (row.Cells["Akce"].Value.ToString() != "Instalovat")
                {
                    row.Cells["Path"].ReadOnly = true;
                    row.Cells["Name"].ReadOnly = true;
                }

                // Always read-only, because the masked text must change together with the hidden
                // encoded string through the popup.
                row.Cells["ConnectionStringHesloSHvezdickama"].ReadOnly = true;
            }
        }

        private void dgvTabulka_RowEnter(object sender, DataGridViewCellEventArgs e)
        {
            DataGridViewRowCollection drc = dgvTabulka.Rows;            // toto je RowEnter a ta kolekce se plni postupne tak se nesmi odcitat 1
            // The Test button is enabled only while the grid has more than one row.
            btnTest.Enabled = (drc.Count > 1);
        }

        private void dgvTabulka_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
        }

        /// <summary>
        /// Checks only the Name, Path, Platforma and hidden ConnectionString cells of one row. A
        /// failing cell gets a red background and a passing one is reset to Color.Empty, so a
        /// corrected cell loses its mark on the next run. Returns false if any checked cell fails.
        /// </summary>
        private bool VerificateRow(DataGridViewRow row)
        {

            bool vysledek = true;
            foreach (DataGridViewCell cell in row.Cells)
            {
                string val = cell.Value?.ToString().Trim();
                string columnName = dgvTabulka.Columns[cell.ColumnIndex].Name;

                if (columnName == "Name" || columnName == "Path" || columnName == "Platforma" || columnName == "ConnectionString")
                {
                    if (columnName == "Name")
                    {
                        // The name limit depends on the path length, capped at 128. Example: a
                        // 30-character path gives 172 - 30 - 8 = 134, so the name must be at most
                        // 133 characters.
                        int delkaCestyAz128Max = Math.Min(Encryptor.NullToEmptyElseToString(row.Cells["Path"].Value).Trim().Length, 128);
                        int maxDelkaNazvuInstance = 172 - delkaCestyAz128Max - 8;
                        if (string.IsNullOrWhiteSpace(val))
                        { vysledek = false; cell.Style.BackColor = Color.Red; }
                        else if (val.Length >= maxDelkaNazvuInstance)
                        {
                            MessageBox.Show("Název instance AS musí být kratší než " + maxDelkaNazvuInstance + " znaků.", "Název je příliš dlouhý", MessageBoxButtons.OK);
                            cell.Style.BackColor = Color.Red; vysledek = false;
                        }
                        else { cell.Style.BackColor = Color.Empty; }
                    }
                    else if (columnName == "Path")
                    {
                        // Empty or whitespace paths fail, and so do paths of 128 characters or
                        // more, which also show a message.
                        if (string.IsNullOrWhiteSpace(val))
                        {
                            vysledek = false; cell.Style.BackColor = Color.Red;
                        }
                        else if (val.Length >= 128)
                        {
                            MessageBox.Show("Cesta musí obsahovat méně než 128 znaků.", "Cesta je příliš dlouhá", MessageBoxButtons.OK);
                            cell.Style.BackColor = Color.Red; vysledek = false;
                        }
                        else { cell.Style.BackColor = Color.Empty; }
                    }
                    else if (columnName == "Platforma")
                    {
                        // Besides being non-empty, the platform must be one of the four display
                        // strings in _enabled_platforms.
                        if (string.IsNullOrWhiteSpace(val) || !_enabled_platforms.Contains(val))
                        {
                            vysledek = false; cell.Style.BackColor = Color.Red;
                        }
                        else { cell.Style.BackColor = Color.Empty; }
                    }
                    else if (columnName == "ConnectionString")
                    {
                        if (string.IsNullOrWhiteSpace(val))
                        {
                            vysledek = false; cell.Style.BackColor = Color.Red;
                        }
                        else { cell.Style.BackColor = Color.Empty; }
                    }
                }
            }

            return vysledek;
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            VerificateAll(true);
        }

        /// <summary>
        /// Uses &amp;= instead of &amp;&amp; so that every row is checked and every bad cell is
        /// marked, even after the first failure. The failure message always appears, but the
        /// success message only when test is true, so btnNext_Click can validate silently.
        /// </summary>
        private bool VerificateAll(bool test)
        {
            bool vysledek = true;
            for (int i = 0; i < dgvTabulka.Rows.Count; i++)
            {
                vysledek &= VerificateRow(dgvTabulka.Rows[i]);
            }
            if (vysledek)
            {
                if (test)
                    MessageBox.Show("Nastavení je OK", "Výsledek testu nastavení", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
                MessageBox.Show("Nastavení je chybné", "Výsledek testu nastavení", MessageBoxButtons.OK, MessageBoxIcon.Warning);

            return vysledek;
        }

        private void dgvTabulka_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            int rowIndex = e.RowIndex;
            int columnIndex = e.ColumnIndex;

            // Header cells report a negative row or column index and are ignored.
            if (rowIndex < 0 || columnIndex < 0)
            {
                return;
            }

            string columnName = dgvTabulka.Columns[columnIndex].Name;

            switch (columnName)
            {
                case "Path":
                    // The folder browser opens only for rows that are still to be installed,
                    // starting at the row's current path; cancelling leaves the cell unchanged.
                    if (dgvTabulka.Rows[rowIndex].Cells["Akce"].Value.ToString() == "Instalovat")
                    {
                        folderBrowserDialog1.SelectedPath = Encryptor.NullToEmptyElseToString(dgvTabulka.Rows[rowIndex].Cells[columnIndex].Value);
                        DialogResult d = folderBrowserDialog1.ShowDialog();
                        if (d == DialogResult.OK)
                        {
                            string fold = folderBrowserDialog1.SelectedPath;
                            dgvTabulka.Rows[rowIndex].Cells[columnIndex].Value = fold;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Umístění již nainstalované instance nelze měnit!", "Informace", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    break;
                case "Name":
                    // Clicking the subfolder of an installed instance only shows a message; its
                    // read-only flag from RebindDataGrid already blocks editing.
                    if (dgvTabulka.Rows[rowIndex].Cells["Akce"].Value.ToString() != "Instalovat")
                    {
                        MessageBox.Show("Podsložku již nainstalované instance nelze měnit!", "Informace", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    break;
                case "ConnectionStringHesloSHvezdickama":
                    try
                    {
                        // The popup starts from the row's current platform and the hidden encoded
                        // connection string, not from the masked text.
                        string platforma = Encryptor.NullToEmptyElseToString(dgvTabulka.Rows[rowIndex].Cells["Platforma"].Value);
                        string connectionString = Encryptor.NullToEmptyElseToString(dgvTabulka.Rows[rowIndex].Cells["ConnectionString"].Value);
                        CsPopUpSimple csPopUpSimple = new CsPopUpSimple(platforma, connectionString, true);
                        DialogResult d1 = csPopUpSimple.ShowDialog();
                        if (d1 == DialogResult.OK)
                        {
                            // Turns the chosen EPlatforma back into the display strings of
                            // _enabled_platforms; any value other than the three listed becomes
                            // "ODBC".
                            switch (CsPopUpSimple.Result.Platforma)
                            {
                                case EPlatforma.MicrosoftSql:
                                    platforma = "MS SQL";
                                    break;
                                case EPlatforma.Oracle:
                                    platforma = "Oracle";
                                    break;
                                case EPlatforma.Informix:
                                    platforma = "Informix";
                                    break;
                                default:
                                    platforma = "ODBC";
                                    break;
                            }

                            // The masked form goes into the visible column and the encoded form
                            // into the hidden one, so both always come from the same popup result.
                            ConnectionStringSecured cs = new ConnectionStringSecured(CsPopUpSimple.Result.ConnectionString);
                            
                            dgvTabulka.Rows[rowIndex].Cells[columnIndex].Value = cs.Hvezdicky;
                            dgvTabulka.Rows[rowIndex].Cells["ConnectionString"].Value = cs.Encoded;
                            dgvTabulka.Rows[rowIndex].Cells["Platforma"].Value = platforma;
                            dgvTabulka.Rows[rowIndex].Cells["Provider"].Value = CsPopUpSimple.Result.Provider;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Any exception from the popup or from encoding is passed to
                        // MpsGlobals.Error and the row is left as it was.
                        MpsGlobals.Error(ex);
                    }
                    break;
            }
        }

        private void dgvTabulka_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            string columnName = dgvTabulka.Columns[e.ColumnIndex].Name;
            // dType is the stored value and eType the edited value; nothing is checked unless they
            // differ.
            string dType = Encryptor.NullToEmptyElseToString(dgvTabulka.Rows[e.RowIndex].Cells[e.ColumnIndex].Value);
            string eType = e.FormattedValue.ToString();

            if (eType != dType)
            {
                if (columnName == "Akce")
                {
                    // pokud jde o novou instanci, tak si nezmenim nic
                    if (dType == "Instalovat")
                    {
                        // Cancelling keeps the user in the cell, and writing dType back restores
                        // the action shown in the combo box.
                        e.Cancel = true;
                        dgvTabulka.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = dType;
                        MessageBox.Show("Akci pro novou instance nelze měnit!", "Informace", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    // pokud jde o nainstalovanou instanci, tak protrebuju natvrdo ohlidat, ze se docasne na instalovat nepresouva
                    else if (e.FormattedValue.ToString() == "Instalovat")
                    {
                        e.Cancel = true;
                        dgvTabulka.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = dType;
                        MessageBox.Show("Akce Instalovat není platnou akcí pro již nainstalovanou instanci!", "Informace", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            // The form is stored globally before validation, so the form can be shown again later
            // without being rebuilt.
            MpsGlobals.formAs3Expert = this;

            // Validation runs silently here (test = false), so only the failure message can
            // appear.
            if (!VerificateAll(false)) return;

            // A new list replaces the global one; the grid's BindingSource keeps a reference to
            // the list it was bound to.
            MpsGlobals.asConfigList = new List<AsConfig>();
            for (int i = 0; i < dgvTabulka.Rows.Count; i++)
            {
                DataGridViewRow r = dgvTabulka.Rows[i];
                if (r.Cells.Count > 0)
                {
                    try
                    {
                        EAkce eAkce;
                        // Any action text other than the three known ones throws; the catch below
                        // reports it and that row is left out of the new list.
                        switch (r.Cells["Akce"].Value.ToString())
                        {
                            case "Aktualizovat":
                                eAkce = EAkce.Aktualizace;
                                break;
                            case "Instalovat":
                                eAkce = EAkce.Instalace;
                                break;
                            case "Smazat":
                                eAkce = EAkce.Smazani;
                                break;
                            default:
                                throw new Exception("Nepodařilo se převést akci na systémový typ");
                        }

                        bool auto;
                        // If the cell text does not parse, TryParse leaves auto as false and port
                        // as 0.
                        bool.TryParse(r.Cells["Auto"].Value.ToString(), out auto);

                        int port;
                        int.TryParse(r.Cells["Port"].Value.ToString(), out port);

                        AsConfig asConfig = new AsConfig()
                        {
                            Akce = eAkce,
                            Name = r.Cells["Name"].Value.ToString(),
                            Path = r.Cells["Path"].Value.ToString(),
                            Platforma = r.Cells["Platforma"].Value.ToString(),
                            Provider = Encryptor.NullToEmptyElseToString(r.Cells["Provider"].Value),
                            ConnectionString = r.Cells["ConnectionString"].Value.ToString(),
                            ConnectionStringHesloSHvezdickama = Encryptor.NullToEmptyElseToString(r.Cells["ConnectionStringHesloSHvezdickama"].Value),
                            Auto = auto,
                            Port = port
                        };

                        MpsGlobals.asConfigList.Add(asConfig);
                    }
                    catch (Exception ex)
                    {
                        MpsGlobals.Error(ex);
                    }
                }
            }

            // This form is only hidden, not closed, so going back from Form4 can show it again
            // with its grid state.
            this.Hide();
            Form4 f4 = new Form4();
            f4.Show();
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            MpsGlobals.formAs3Expert = this;
            this.Hide();
            // An existing Form2 is shown again when there is one; otherwise a new one is made.
            if (MpsGlobals.form2 != null)
                MpsGlobals.form2.Show();
            else
            {
                Form2 f2 = new Form2();
                f2.Show();
            }
        }

        private void FormAS3Expert_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing this window ends the whole application, including the hidden wizard forms.
            Application.Exit();
        }

        /// <summary>
        /// Returns the lowest "Instance-NNN" name that no row uses, scanning every row for each
        /// candidate. Example: with Instance-001 and Instance-003 present it returns Instance-002.
        /// </summary>
        string getUnusedName()
        {
            int i = 0;
            bool isUsed;
            do
            {
                i += 1;
                isUsed = false;
                foreach (DataGridViewRow row in dgvTabulka.Rows)
                {
                    if (Encryptor.NullToEmptyElseToString(row.Cells["Name"].Value) == "Instance-" + i.ToString("D3"))
                    {
                        isUsed = true;
                    }
                }
            } while (isUsed);
            return "Instance-" + i.ToString("D3");
        }

        /// <summary>
        /// Returns the first port from 9001 upward that no row shows in its Port cell. Example:
        /// with 9001 and 9002 taken it returns 9003. For these values "D3" formatting gives the
        /// plain digits, so the comparison works on the same text as the cell.
        /// </summary>
        int getUnusedPort()
        {
            int i = 9000;
            bool isUsed;
            do
            {
                i += 1;
                isUsed = false;
                foreach (DataGridViewRow row in dgvTabulka.Rows)
                {
                    if (row.Cells["Port"].Value.ToString() == i.ToString("D3"))
                    {
                        isUsed = true;
                    }
                }
            } while (isUsed);
            return i;
        }

        private void btn_add_Click(object sender, EventArgs e)
        {
            string platforma = "";
            string connectionString = "";

            // The popup starts from the last row's platform and connection string, so a new
            // instance can reuse the previous database settings.
            if (dgvTabulka.Rows.Count > 0)
            {
                platforma = Encryptor.NullToEmptyElseToString(dgvTabulka.Rows[dgvTabulka.Rows.Count - 1].Cells["Platforma"].Value);
                connectionString = Encryptor.NullToEmptyElseToString(dgvTabulka.Rows[dgvTabulka.Rows.Count - 1].Cells["ConnectionString"].Value);
            }

            CsPopUpSimple csPopUpSimple = new CsPopUpSimple(platforma, connectionString, true);
            DialogResult d1 = csPopUpSimple.ShowDialog();
            // If the dialog is cancelled nothing is added and the grid is not rebound.
            if (d1 == DialogResult.OK)
            {
                switch (CsPopUpSimple.Result.Platforma)
                {
                    case EPlatforma.MicrosoftSql:
                        platforma = "MS SQL";
                        break;
                    case EPlatforma.Oracle:
                        platforma = "Oracle";
                        break;
                    case EPlatforma.Informix:
                        platforma = "Informix";
                        break;
                    default:
                        platforma = "ODBC";
                        break;
                }

                ConnectionStringSecured cs = new ConnectionStringSecured(CsPopUpSimple.Result.ConnectionString);

                // New instances always start as installs with autostart on, the root folder from
                // tb_path, and a free name and port.
                AsConfig asConfig = new AsConfig()
                {
                    Akce = EAkce.Instalace,
                    Name = getUnusedName(),
                    Path = tb_path.Text,
                    Platforma = platforma,
                    Provider = CsPopUpSimple.Result.Provider,
                    ConnectionString = cs.Encoded,
                    ConnectionStringHesloSHvezdickama = cs.Hvezdicky,
                    Auto = true,
                    Port = getUnusedPort()
                };

                // The item goes into the global list, not into the grid, and the rebind makes it
                // appear as a row.
                MpsGlobals.asConfigList.Add(asConfig);
                RebindDataGrid();
            }
        }

        private void btn_folder_Click(object sender, EventArgs e)
        {
            folderBrowserDialog1.SelectedPath = DefaultInstallPath();
            DialogResult d = folderBrowserDialog1.ShowDialog();
            if (d == DialogResult.OK)
            {
                string fold = folderBrowserDialog1.SelectedPath;
                // The chosen folder gets a "KS-AS" subfolder unless it already ends with it.
                // Example: D:\Apps becomes D:\Apps\KS-AS.
                if (!fold.EndsWith("KS-AS"))
                {
                    fold = Path.Combine(fold, "KS-AS");
                }
                tb_path.Text = fold;

                // Every row gets the new root; the button is enabled only when no instances
                // existed at load, so these rows are all new installs.
                foreach (DataGridViewRow row in dgvTabulka.Rows)
                {
                    row.Cells["Path"].Value = fold;
                }
            }
        }

        private string DefaultInstallPath()
        {
            // Default root is a "KS-AS" folder under the 32-bit Program Files folder.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "KS-AS");
        }

        private void btn_rem_Click(object sender, EventArgs e)
        {
            if (dgvTabulka.SelectedRows.Count == 0)
            {
                MessageBox.Show("Neoznačili jste žádný řádek!", "Informace", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Goes backwards because removing a row shrinks SelectedRows, and counting down keeps
            // the lower indexes valid.
            for (int i = dgvTabulka.SelectedRows.Count - 1; i >= 0; i--)
            {
                // Rows not yet installed are dropped at once; existing instances stay and are
                // marked "Smazat", which btnNext_Click turns into EAkce.Smazani.
                if (dgvTabulka.SelectedRows[i].Cells["Akce"].Value.ToString() == "Instalovat")
                {
                    dgvTabulka.Rows.Remove(dgvTabulka.SelectedRows[i]);
                }
                else
                {
                    dgvTabulka.SelectedRows[i].Cells["Akce"].Value = "Smazat";
                }
            }
        }
	}
}
