using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using MaPSetup.CodeBehind.Classes;
using MaPSetup.CodeBehind.Enums;
using MaPSetup.GUI.Base;

namespace MaPSetup.GUI.General
{
    /// <summary>
    /// Second step: the action for the chosen product and, for the desktop application, its folder.
    /// </summary>
    public class Form2 : SettingsExtendedForm
    {
        private Label label1;
        private Label lblProdukt;
        private Label label2;
        private RadioButton rbInstalovat;
        private RadioButton rbAktualizovat;
        private RadioButton rbSmazat;
        private Label lblCesta;
        private TextBox tbCesta;
        private Button btnCesta;
        private Button btnZpet;
        private Button btnDalsi;
        private FolderBrowserDialog folderBrowserDialog1;

        public Form2()
        {
            InitializeComponent();
            Text = "MaPSetup - Výběr akce - verze: " + Application.ProductVersion;
            if (MpsGlobals.IsAdministrator() == true)
                Text += " [ Administrátor ] ";

            string nainstalovano;
            if (MpsGlobals.isTk)
            {
                lblProdukt.Text = MpsGlobals.TypTk;
                nainstalovano = Form4.GetActualVerzeTk();
            }
            else if (MpsGlobals.isWk)
            {
                lblProdukt.Text = MpsGlobals.TypWk;
                nainstalovano = Form4.GetActualVerzeWk();
            }
            else
            {
                lblProdukt.Text = MpsGlobals.TypAs;
                nainstalovano = Form4.GetActualVerzeAs();
            }

            // The action from the command line wins; otherwise an installed product is updated.
            switch (MpsGlobals.akce)
            {
                case EAkce.Instalace:
                    rbInstalovat.Checked = true;
                    break;
                case EAkce.Aktualizace:
                    rbAktualizovat.Checked = true;
                    break;
                case EAkce.Smazani:
                    rbSmazat.Checked = true;
                    break;
                default:
                    if (string.IsNullOrEmpty(nainstalovano))
                        rbInstalovat.Checked = true;
                    else
                        rbAktualizovat.Checked = true;
                    break;
            }

            // Only the desktop application asks for its folder here.
            lblCesta.Visible = MpsGlobals.isTk;
            tbCesta.Visible = MpsGlobals.isTk;
            btnCesta.Visible = MpsGlobals.isTk;
            if (MpsGlobals.isTk)
                tbCesta.Text = string.IsNullOrWhiteSpace(MpsGlobals.TkPath) ? RegistrMaPSetup.GetTkPath() : MpsGlobals.TkPath;
        }

        private void btnDalsi_Click(object sender, EventArgs e)
        {
            if (MpsGlobals.isTk && string.IsNullOrWhiteSpace(tbCesta.Text))
            {
                MpsGlobals.Warning("Není zadán adresář aplikace", "Zadejte cílový adresář");
                return;
            }

            if (rbInstalovat.Checked)
                MpsGlobals.akce = EAkce.Instalace;
            else if (rbSmazat.Checked)
                MpsGlobals.akce = EAkce.Smazani;
            else
                MpsGlobals.akce = EAkce.Aktualizace;

            if (MpsGlobals.isTk)
                MpsGlobals.TkPath = tbCesta.Text.Trim().TrimEnd(new char[] { '\\', '/' });

            // The version offered depends on the action, so the list is read again for it.
            if (MpsGlobals.akce != EAkce.Smazani)
                MpsGlobals.zipFilenames = KsDownload.GetZipFilenames();

            MpsGlobals.form2 = this;
            Hide();
            if (MpsGlobals.isAs)
                (MpsGlobals.formAs3Expert ?? new FormAs3Expert()).Show();
            else if (MpsGlobals.isWk)
                (MpsGlobals.formWk3 ?? new FormWk3()).Show();
            else
                (MpsGlobals.form4 ?? new Form4()).Show();
        }

        private void btnZpet_Click(object sender, EventArgs e)
        {
            MpsGlobals.form2 = this;
            Hide();
            (MpsGlobals.form1 ?? new Form1()).Show();
        }

        private void btnCesta_Click(object sender, EventArgs e)
        {
            folderBrowserDialog1.SelectedPath = tbCesta.Text;
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
                tbCesta.Text = folderBrowserDialog1.SelectedPath;
        }

        private void Form2_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Later steps keep this form hidden, so closing it ends the whole application.
            Application.Exit();
        }

        /// <summary>
        /// Registers with regsvr32 the DLL given by /DLL, relative to TkPath unless rooted, or else
        /// every DLL in TkPath. Failures go through Error, the registered DLLs through Info.
        /// </summary>
        public static void WrapperRegisterDll()
        {
            List<string> dlls = new List<string>();
            if (MpsGlobals.registerDllExplicit && !string.IsNullOrWhiteSpace(MpsGlobals.explicitPathToDll))
            {
                string dll = MpsGlobals.explicitPathToDll;
                if (!Path.IsPathRooted(dll))
                    dll = Path.Combine(Encryptor.NullToEmptyElseToString(MpsGlobals.TkPath), dll);
                if (!File.Exists(dll))
                {
                    MpsGlobals.Error("Knihovna " + dll + " neexistuje", "Registrace knihoven");
                    return;
                }
                dlls.Add(dll);
            }
            else
            {
                if (string.IsNullOrWhiteSpace(MpsGlobals.TkPath) || !Directory.Exists(MpsGlobals.TkPath))
                {
                    MpsGlobals.Error("Adresář aplikace " + MpsGlobals.TkPath + " neexistuje", "Registrace knihoven");
                    return;
                }
                dlls.AddRange(Directory.GetFiles(MpsGlobals.TkPath, "*.dll"));
            }

            List<string> registrovane = new List<string>();
            foreach (string dll in dlls)
            {
                try
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo("regsvr32", "/s \"" + dll + "\"");
                    startInfo.UseShellExecute = false;
                    using (Process process = Process.Start(startInfo))
                    {
                        process.WaitForExit();
                        if (process.ExitCode == 0)
                            registrovane.Add(dll);
                        else
                            MpsGlobals.Error("Registrace knihovny " + dll + " skončila s kódem " + process.ExitCode, "Registrace knihoven");
                    }
                }
                catch (Exception ex)
                {
                    MpsGlobals.Error("Registrace knihovny " + dll + " se nezdařila", ex);
                }
            }
            MpsGlobals.Info("Zaregistrováno knihoven: " + registrovane.Count + Environment.NewLine + string.Join(Environment.NewLine, registrovane), "Registrace knihoven");
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.lblProdukt = new Label();
            this.label2 = new Label();
            this.rbInstalovat = new RadioButton();
            this.rbAktualizovat = new RadioButton();
            this.rbSmazat = new RadioButton();
            this.lblCesta = new Label();
            this.tbCesta = new TextBox();
            this.btnCesta = new Button();
            this.btnZpet = new Button();
            this.btnDalsi = new Button();
            this.folderBrowserDialog1 = new FolderBrowserDialog();
            this.SuspendLayout();
            // 
            // btnSetting
            // 
            this.btnSetting.Location = new Point(12, 61);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = Color.Transparent;
            this.label1.ForeColor = Color.White;
            this.label1.Location = new Point(140, 86);
            this.label1.Name = "label1";
            this.label1.Text = "Vybraný produkt:";
            // 
            // lblProdukt
            // 
            this.lblProdukt.AutoSize = true;
            this.lblProdukt.BackColor = Color.Transparent;
            this.lblProdukt.Font = new Font("Microsoft Sans Serif", 11.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.lblProdukt.ForeColor = Color.White;
            this.lblProdukt.Location = new Point(260, 81);
            this.lblProdukt.Name = "lblProdukt";
            this.lblProdukt.Text = "_";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = Color.Transparent;
            this.label2.Font = new Font("Microsoft Sans Serif", 11.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.label2.ForeColor = Color.White;
            this.label2.Location = new Point(140, 123);
            this.label2.Name = "label2";
            this.label2.Text = "Vyberte akci";
            // 
            // rbInstalovat
            // 
            this.rbInstalovat.AutoSize = true;
            this.rbInstalovat.BackColor = Color.Transparent;
            this.rbInstalovat.ForeColor = Color.White;
            this.rbInstalovat.Location = new Point(170, 158);
            this.rbInstalovat.Name = "rbInstalovat";
            this.rbInstalovat.TabIndex = 1;
            this.rbInstalovat.Text = "Instalovat";
            this.rbInstalovat.UseVisualStyleBackColor = false;
            // 
            // rbAktualizovat
            // 
            this.rbAktualizovat.AutoSize = true;
            this.rbAktualizovat.BackColor = Color.Transparent;
            this.rbAktualizovat.ForeColor = Color.White;
            this.rbAktualizovat.Location = new Point(170, 191);
            this.rbAktualizovat.Name = "rbAktualizovat";
            this.rbAktualizovat.TabIndex = 2;
            this.rbAktualizovat.Text = "Aktualizovat";
            this.rbAktualizovat.UseVisualStyleBackColor = false;
            // 
            // rbSmazat
            // 
            this.rbSmazat.AutoSize = true;
            this.rbSmazat.BackColor = Color.Transparent;
            this.rbSmazat.ForeColor = Color.White;
            this.rbSmazat.Location = new Point(170, 224);
            this.rbSmazat.Name = "rbSmazat";
            this.rbSmazat.TabIndex = 3;
            this.rbSmazat.Text = "Smazat";
            this.rbSmazat.UseVisualStyleBackColor = false;
            // 
            // lblCesta
            // 
            this.lblCesta.AutoSize = true;
            this.lblCesta.BackColor = Color.Transparent;
            this.lblCesta.ForeColor = Color.White;
            this.lblCesta.Location = new Point(140, 272);
            this.lblCesta.Name = "lblCesta";
            this.lblCesta.Text = "Adresář aplikace:";
            // 
            // tbCesta
            // 
            this.tbCesta.Location = new Point(260, 269);
            this.tbCesta.Name = "tbCesta";
            this.tbCesta.Size = new Size(400, 20);
            this.tbCesta.TabIndex = 4;
            // 
            // btnCesta
            // 
            this.btnCesta.Location = new Point(666, 268);
            this.btnCesta.Name = "btnCesta";
            this.btnCesta.Size = new Size(30, 22);
            this.btnCesta.TabIndex = 5;
            this.btnCesta.Text = "..";
            this.btnCesta.Click += new EventHandler(this.btnCesta_Click);
            // 
            // btnZpet
            // 
            this.btnZpet.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.btnZpet.Location = new Point(478, 425);
            this.btnZpet.Name = "btnZpet";
            this.btnZpet.Size = new Size(128, 23);
            this.btnZpet.TabIndex = 6;
            this.btnZpet.Text = "Zpět";
            this.btnZpet.Click += new EventHandler(this.btnZpet_Click);
            // 
            // btnDalsi
            // 
            this.btnDalsi.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.btnDalsi.Location = new Point(612, 425);
            this.btnDalsi.Name = "btnDalsi";
            this.btnDalsi.Size = new Size(128, 23);
            this.btnDalsi.TabIndex = 7;
            this.btnDalsi.Text = "Další";
            this.btnDalsi.Click += new EventHandler(this.btnDalsi_Click);
            // 
            // Form2
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.ClientSize = new Size(752, 460);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblProdukt);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.rbInstalovat);
            this.Controls.Add(this.rbAktualizovat);
            this.Controls.Add(this.rbSmazat);
            this.Controls.Add(this.lblCesta);
            this.Controls.Add(this.tbCesta);
            this.Controls.Add(this.btnCesta);
            this.Controls.Add(this.btnZpet);
            this.Controls.Add(this.btnDalsi);
            this.Name = "Form2";
            this.FormClosing += new FormClosingEventHandler(this.Form2_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
