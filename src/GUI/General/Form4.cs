using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using MaPSetup.CodeBehind.Classes;
using MaPSetup.CodeBehind.Enums;
using MaPSetup.GUI.Base;

namespace MaPSetup.GUI.General
{
    /// <summary>
    /// The last step: downloads the package and installs, updates or removes the chosen product,
    /// from the Spustit button or, with no window, from ProvedZPrikazoveRadky.
    /// </summary>
    public class Form4 : SettingsExtendedForm
    {
        private Label label1;
        private Label lblPrehled;
        private TextBox tbInfo;
        private Label lblStav;
        private Button btnZpet;
        private Button btnSpustit;

        public Form4()
        {
            InitializeComponent();
            MpsGlobals.form4 = this;
            WkInstalace.form4 = this;
            Text = "MaPSetup - Provedení akce - verze: " + Application.ProductVersion;
            if (MpsGlobals.IsAdministrator() == true)
                Text += " [ Administrátor ] ";

            // Started without the AS step (Program.Run for /TYPE AS), the instances are the
            // installed ones.
            if (MpsGlobals.isAs && MpsGlobals.formAs3Expert == null)
                MpsGlobals.asConfigList = RegistrMaPSetup.GetAsConfigs();
            VypisPrehled();
        }

        public static string GetActualVerzeTk()
        {
            return InfoTxt.GetParam(EProdukt.DesktopovaAplikace, "Verze");
        }

        public static string GetActualVerzeWk()
        {
            return InfoTxt.GetParam(EProdukt.Portal, "WKVerze");
        }

        public static string GetActualVerzeAs()
        {
            return InfoTxt.GetParam(EProdukt.AplikacniServer, "ASVerze");
        }

        /// <summary>
        /// Adds text to the log, shows a caption that is not empty as the status line, and in
        /// silent mode writes the text to the console too.
        /// </summary>
        public void ZobrazInfo(string text, string caption)
        {
            if (text != null)
            {
                tbInfo.AppendText(text.TrimEnd('\r', '\n') + Environment.NewLine);
                if (MpsGlobals.isSilent) Console.WriteLine(text.TrimEnd('\r', '\n'));
            }
            if (!string.IsNullOrEmpty(caption))
                lblStav.Text = caption;
            // The work runs on the UI thread, so the form is painted here.
            if (Visible) Refresh();
        }

        /// <summary>
        /// Unpacks each package, downloaded into Program.tempdir, into folder. Errors propagate.
        /// </summary>
        public void guiRozbal(List<string> zips, string folder)
        {
            foreach (string zip in zips)
            {
                ZobrazInfo("Rozbaluji " + zip + " do " + folder + ".", "Rozbaluji " + zip);
                MpsGlobals.UnZip(Path.Combine(Program.tempdir, zip), folder);
            }
        }

        public void ProvedZPrikazoveRadky()
        {
            Proved();
        }

        private static string NazevAkce(EAkce akce)
        {
            switch (akce)
            {
                case EAkce.Instalace:
                    return "Instalovat";
                case EAkce.Aktualizace:
                    return "Aktualizovat";
                case EAkce.Smazani:
                    return "Smazat";
                default:
                    return "nezvolena";
            }
        }

        private void VypisPrehled()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Produkt: " + (MpsGlobals.isTk ? MpsGlobals.TypTk : MpsGlobals.isWk ? MpsGlobals.TypWk : MpsGlobals.TypAs));
            sb.AppendLine("Akce: " + NazevAkce(MpsGlobals.akce));
            if (MpsGlobals.akce != EAkce.Smazani)
                sb.AppendLine("Verze: " + (MpsGlobals.verze ?? "nezjištěno"));
            if (MpsGlobals.isTk)
                sb.AppendLine("Adresář: " + MpsGlobals.TkPath);
            else if (MpsGlobals.isWk)
                sb.AppendLine("Instance: " + string.Join(", ", MpsGlobals.wkPaths));
            else if (MpsGlobals.asConfigList != null)
                foreach (AsConfig asConfig in MpsGlobals.asConfigList)
                    sb.AppendLine("Instance: " + NazevAkce(asConfig.Akce) + " " + Path.Combine(asConfig.Path, asConfig.Name));
            lblPrehled.Text = sb.ToString();
        }

        private void Form4_VisibleChanged(object sender, EventArgs e)
        {
            // A kept form is shown again after the earlier steps changed, so the list is renewed.
            if (Visible) VypisPrehled();
        }

        private void btnSpustit_Click(object sender, EventArgs e)
        {
            btnSpustit.Enabled = false;
            btnZpet.Enabled = false;
            Cursor = Cursors.WaitCursor;
            try
            {
                Proved();
            }
            finally
            {
                Cursor = Cursors.Default;
                btnSpustit.Enabled = true;
                btnZpet.Enabled = true;
            }
        }

        private void btnZpet_Click(object sender, EventArgs e)
        {
            Hide();
            if (MpsGlobals.isAs)
                (MpsGlobals.formAs3Expert ?? new FormAs3Expert()).Show();
            else if (MpsGlobals.isWk)
                (MpsGlobals.formWk3 ?? new FormWk3()).Show();
            else
                (MpsGlobals.form2 ?? new Form2()).Show();
        }

        private void Form4_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The earlier steps are only hidden, so closing this one ends the whole application.
            Application.Exit();
        }

        private void Proved()
        {
            if (MpsGlobals.akce != EAkce.Instalace && MpsGlobals.akce != EAkce.Aktualizace && MpsGlobals.akce != EAkce.Smazani)
            {
                MpsGlobals.Error("Není zvolena akce: instalovat, aktualizovat nebo smazat.");
                return;
            }

            try
            {
                List<string> zips = new List<string>();
                // The AS rows carry their own actions; a package is needed when one of them is
                // not a removal.
                bool potrebaBalicku = MpsGlobals.isAs
                    ? MpsGlobals.asConfigList != null && MpsGlobals.asConfigList.Exists(c => c.Akce != EAkce.Smazani)
                    : MpsGlobals.akce != EAkce.Smazani;
                if (potrebaBalicku)
                {
                    if (string.IsNullOrEmpty(MpsGlobals.verze))
                    {
                        MpsGlobals.Error("Není určena verze, kterou instalovat.");
                        return;
                    }
                    string zip = (MpsGlobals.isTk ? "PBD" : MpsGlobals.isWk ? "PRT" : "APS") + MpsGlobals.verze + ".zip";
                    if (MpsGlobals.zipFilenames == null || !MpsGlobals.zipFilenames.Exists(z => string.Equals(z, zip, StringComparison.OrdinalIgnoreCase)))
                    {
                        MpsGlobals.Error("Balíček " + zip + " není k dispozici.");
                        return;
                    }
                    ZobrazInfo("Stahuji " + zip + ".", "Stahuji " + zip);
                    if (!KsDownload.DownloadFromKs(zip)) return;
                    zips.Add(zip);
                }

                bool ok;
                if (MpsGlobals.isTk)
                    ok = ProvedTk(zips);
                else if (MpsGlobals.isWk)
                    ok = ProvedWk(zips);
                else
                    ok = ProvedAs(zips);

                if (ok)
                    ZobrazInfo("Hotovo.", "Hotovo");
                else
                    ZobrazInfo("Ukončeno s chybou.", "Ukončeno s chybou");
            }
            catch (Exception ex)
            {
                MpsGlobals.Error("Provedení akce se nezdařilo", ex);
            }
        }

        /// <summary>
        /// A folder that exists must let every file be rewritten before anything is unpacked.
        /// </summary>
        private static bool KontrolaAdresare(string folder)
        {
            string name, error;
            if (!Directory.Exists(folder) || MpsGlobals.KontrolaTransakcnosti(folder, out name, out error)) return true;
            MpsGlobals.Error(error, "Soubory v " + folder + " nelze přepsat");
            return false;
        }

        private bool ProvedTk(List<string> zips)
        {
            if (string.IsNullOrWhiteSpace(MpsGlobals.TkPath))
            {
                MpsGlobals.Error("Není zadán adresář aplikace.");
                return false;
            }
            if (MpsGlobals.akce == EAkce.Smazani)
            {
                if (Directory.Exists(MpsGlobals.TkPath))
                {
                    ZobrazInfo("Mažu adresář " + MpsGlobals.TkPath + ".", "Mažu");
                    Objects.DeleteDirectory(MpsGlobals.TkPath, new List<string>());
                }
                InfoTxt.DeleteParam(EProdukt.DesktopovaAplikace, "PATH");
                InfoTxt.DeleteParam(EProdukt.DesktopovaAplikace, "Verze");
                return true;
            }

            if (!KontrolaAdresare(MpsGlobals.TkPath)) return false;
            guiRozbal(zips, MpsGlobals.TkPath);
            RegistrMaPSetup.UpdateRegistrTk(MpsGlobals.TkPath, MpsGlobals.verze);
            return true;
        }

        private bool ProvedWk(List<string> zips)
        {
            List<string> instance = MpsGlobals.wkPaths;
            foreach (string cesta in instance)
                WkInstalace.StopInstance(cesta);
            try
            {
                if (MpsGlobals.akce == EAkce.Smazani)
                {
                    foreach (string cesta in instance)
                    {
                        if (!Directory.Exists(cesta)) continue;
                        ZobrazInfo("Mažu adresář " + cesta + ".", "Mažu");
                        Objects.DeleteDirectory(cesta, new List<string>());
                    }
                    WkInstalace.WkZapisDoRegistru();
                    return true;
                }

                foreach (string cesta in instance)
                    if (!KontrolaAdresare(cesta)) return false;
                WkInstalace.WkPripravaPredRozbalenim();
                WkInstalace.WkRozbaleniSouboru(zips);
                WkInstalace.WkUpravConfig();
                WkInstalace.WkZapisDoRegistru();
                return true;
            }
            catch (Exception ex)
            {
                // The steps have reported their own errors.
                MaPSetupLog.Write(ex);
                ZobrazInfo("Přerušeno: " + ex.Message, "Přerušeno");
                return false;
            }
            finally
            {
                if (MpsGlobals.akce != EAkce.Smazani)
                    foreach (string cesta in instance)
                        WkInstalace.StartInstance(cesta);
            }
        }

        private bool ProvedAs(List<string> zips)
        {
            bool ok = true;
            bool rozbaleno = false;
            List<AsConfig> ponechane = new List<AsConfig>();
            foreach (AsConfig asConfig in MpsGlobals.asConfigList)
            {
                string slozka = Path.Combine(asConfig.Path, asConfig.Name);
                try
                {
                    string sluzba = AsInstalace.GetInstaledServiceNameByExe(asConfig.BinPath());
                    if (sluzba != null)
                        SpustSekvenci(asConfig.UninstallBatSequence(sluzba));

                    if (asConfig.Akce == EAkce.Smazani)
                    {
                        if (Directory.Exists(slozka))
                        {
                            ZobrazInfo("Mažu adresář " + slozka + ".", "Mažu");
                            Objects.DeleteDirectory(slozka, new List<string>());
                        }
                        continue;
                    }

                    ponechane.Add(asConfig);
                    if (!KontrolaAdresare(slozka))
                    {
                        ok = false;
                        continue;
                    }
                    guiRozbal(zips, slozka);
                    rozbaleno = true;
                    string config = asConfig.BinPath() + ".config";
                    if (!File.Exists(config))
                        File.Copy(asConfig.BinPath() + ".default.config", config);
                    asConfig.Save();
                    string info = "";
                    asConfig.Kontrola(ref info);
                    if (!string.IsNullOrEmpty(info))
                        ZobrazInfo(slozka + ":" + Environment.NewLine + info, null);

                    if (sluzba == null)
                    {
                        int i = 0;
                        sluzba = "ASServer";
                        while (AsInstalace.IsServiceInstaled(sluzba))
                            sluzba = "ASServer" + (++i);
                    }
                    SpustSekvenci(asConfig.InstallBatSequence(sluzba));
                }
                catch (Exception ex)
                {
                    MpsGlobals.Error("Instance " + slozka, ex);
                    ok = false;
                }
            }

            MpsGlobals.asConfigList = ponechane;
            // ASSeanceManager lives in the shared root of the instances.
            if (rozbaleno && ponechane.Count > 0 && AsInstalace.IsSharedRoot(ponechane))
            {
                guiRozbal(zips, ponechane[0].Path);
                AsInstalace.AsSeanceManagerConfig(ponechane[0].Path);
            }
            RegistrMaPSetup.As_Save(ponechane);
            return ok;
        }

        /// <summary>
        /// Runs each line of an sc sequence as a process: the first word is the program, the rest
        /// its arguments.
        /// </summary>
        private void SpustSekvenci(string sekvence)
        {
            foreach (string radek in sekvence.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int mezera = radek.IndexOf(' ');
                ProcessStartInfo startInfo = new ProcessStartInfo(radek.Substring(0, mezera), radek.Substring(mezera + 1));
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                    ZobrazInfo(radek + " - návratový kód " + process.ExitCode, null);
                }
            }
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.lblPrehled = new Label();
            this.tbInfo = new TextBox();
            this.lblStav = new Label();
            this.btnZpet = new Button();
            this.btnSpustit = new Button();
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
            this.label1.Font = new Font("Microsoft Sans Serif", 11.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.label1.ForeColor = Color.White;
            this.label1.Location = new Point(140, 81);
            this.label1.Name = "label1";
            this.label1.Text = "Provedení akce";
            // 
            // lblPrehled
            // 
            this.lblPrehled.BackColor = Color.Transparent;
            this.lblPrehled.ForeColor = Color.White;
            this.lblPrehled.Location = new Point(140, 108);
            this.lblPrehled.Name = "lblPrehled";
            this.lblPrehled.Size = new Size(600, 80);
            // 
            // tbInfo
            // 
            this.tbInfo.Location = new Point(140, 192);
            this.tbInfo.Multiline = true;
            this.tbInfo.Name = "tbInfo";
            this.tbInfo.ReadOnly = true;
            this.tbInfo.ScrollBars = ScrollBars.Vertical;
            this.tbInfo.Size = new Size(600, 200);
            this.tbInfo.TabIndex = 1;
            // 
            // lblStav
            // 
            this.lblStav.AutoSize = true;
            this.lblStav.BackColor = Color.Transparent;
            this.lblStav.ForeColor = Color.White;
            this.lblStav.Location = new Point(13, 400);
            this.lblStav.Name = "lblStav";
            // 
            // btnZpet
            // 
            this.btnZpet.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.btnZpet.Location = new Point(478, 425);
            this.btnZpet.Name = "btnZpet";
            this.btnZpet.Size = new Size(128, 23);
            this.btnZpet.TabIndex = 2;
            this.btnZpet.Text = "Zpět";
            this.btnZpet.Click += new EventHandler(this.btnZpet_Click);
            // 
            // btnSpustit
            // 
            this.btnSpustit.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.btnSpustit.Location = new Point(612, 425);
            this.btnSpustit.Name = "btnSpustit";
            this.btnSpustit.Size = new Size(128, 23);
            this.btnSpustit.TabIndex = 3;
            this.btnSpustit.Text = "Spustit";
            this.btnSpustit.Click += new EventHandler(this.btnSpustit_Click);
            // 
            // Form4
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.ClientSize = new Size(752, 460);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblPrehled);
            this.Controls.Add(this.tbInfo);
            this.Controls.Add(this.lblStav);
            this.Controls.Add(this.btnZpet);
            this.Controls.Add(this.btnSpustit);
            this.Name = "Form4";
            this.FormClosing += new FormClosingEventHandler(this.Form4_FormClosing);
            this.VisibleChanged += new EventHandler(this.Form4_VisibleChanged);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
