/*
 * Shows a product choice of three radio buttons and lists the installed and available version next
 * to each one. When the form is first shown, it fetches the zip file list through KsDownload into
 * MpsGlobals and then fills in the version labels. Next copies the choice into the MpsGlobals
 * flags, stores this form in MpsGlobals.form1, hides it, and shows either the cached
 * MpsGlobals.form2 or a new Form2. Changing the choice clears that cache, so the next Form2 is
 * built fresh. Closing this form exits the application.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using MaPSetup.CodeBehind.Classes;
using MaPSetup.GUI.Base;

namespace MaPSetup.GUI.General
{
  public class Form1 : SettingsExtendedForm
  {
    private IContainer components;
    private RadioButton cbTK;
    private RadioButton cbWK;
    private RadioButton cbAS;
    private Label label1;
    private Button next1;
    private LinkLabel llOdkazNaMaPSetup;
    private Label lblInfoAktualizace;
    private Label lblTK;
    private Label lblWK;
    private Label lblAS;

    public Form1()
    {
      InitializeComponent();
      cbTK.Text = "KS mzdy PROFi";
      cbWK.Text = "KS portál";
      cbAS.Text = "Aplikační server";
      // Places each version label 13 px right of its radio button's current right edge and shifts
      // it down by RbToLblVAlign. For example, cbTK at X 170 with width 51 puts lblTK at X 234.
      lblTK.Location = new System.Drawing.Point(cbTK.Location.X + cbTK.Size.Width + 13, cbTK.Location.Y + MpsGlobals.RbToLblVAlign);
      lblWK.Location = new System.Drawing.Point(cbWK.Location.X + cbWK.Size.Width + 13, cbWK.Location.Y + MpsGlobals.RbToLblVAlign);
      Text = @"MaPSetup - Nabídka produktů - verze: " + Application.ProductVersion;
      if (MpsGlobals.IsAdministrator() == true)
      {
        Text += @" [ Administrátor ] ";
      }
      // The link spans the whole label text, so a click anywhere on it passes this address as
      // LinkData to the LinkClicked handler.
      llOdkazNaMaPSetup.Links.Add(0, llOdkazNaMaPSetup.Text.Length, @"https://prirucky.dodavatel.example/Aktualizace_pomoc%C3%AD_utility_MaPSetup");
    }

    private void Form1_Load(object sender, EventArgs e)
    {
    }

    private void Form1_Shown(object sender, EventArgs e)
    {
      lblInfoAktualizace.Text = @"Zjištuji nové verze z " + KsDownload.WebBaseUrl;
      // Lets the status text repaint before the blocking server query below runs.
      Application.DoEvents();
      MpsGlobals.zipFilenames = KsDownload.GetZipFilenames();
      // A null list means the server could not be reached, so the status label shows an error
      // instead of being cleared.
      if (MpsGlobals.zipFilenames == null)
        lblInfoAktualizace.Text = "Nepodařilo se spojit ze serverem Dodavatel s.r.o.";
      else
        lblInfoAktualizace.Text = "";

      displayVerze();
      // The form can open with a button already checked, so Next is enabled from the current state
      // rather than left at its designer default.
      next1.Enabled = cbTK.Checked || cbAS.Checked || cbWK.Checked;
      if (next1.Enabled)
      {
        next1.ForeColor = System.Drawing.Color.Black;
      }
    }

    /// <summary>
    /// For each product, builds "installed [available]" text and shows a placeholder when a value
    /// is missing. The label turns gray only when checking is on, both versions are known and the
    /// two strings match exactly. For example, "1.2" against "1.2" is gray, but "1.2" against
    /// "1.10" stays white, since the comparison is ordinal, not numeric.
    /// </summary>
    internal void displayVerze()
    {
      string actualVer = Form4.GetActualVerzeTk();
      lblTK.Text = @" - Nainstalováno: " + (string.IsNullOrEmpty(actualVer) ? "nezjištěno" : actualVer)
        + @" [ K dispozici: " + (MpsGlobals.verze ?? "nezjištěno") + @" ]";
      if (!MpsGlobals.noCheck && actualVer != null && MpsGlobals.verze != null && string.Compare(actualVer, MpsGlobals.verze, StringComparison.Ordinal) == 0)
        lblTK.ForeColor = System.Drawing.Color.Gray;
      else
        lblTK.ForeColor = System.Drawing.Color.White;

      actualVer = Form4.GetActualVerzeWk();
      lblWK.Text = @" - Nainstalováno: " + (string.IsNullOrEmpty(actualVer) ? "nezjištěno" : actualVer)
        + @" [ K dispozici: " + (MpsGlobals.verze ?? "nezjištěno") + @" ]";
      if (!MpsGlobals.noCheck && actualVer != null && MpsGlobals.verze != null && string.Compare(actualVer, MpsGlobals.verze, StringComparison.Ordinal) == 0)
        lblWK.ForeColor = System.Drawing.Color.Gray;
      else
        lblWK.ForeColor = System.Drawing.Color.White;

      actualVer = Form4.GetActualVerzeAs();
      lblAS.Text = @" - Nainstalováno: " + (string.IsNullOrEmpty(actualVer) ? "nezjištěno" : actualVer)
        + @" [ K dispozici: " + (MpsGlobals.verze ?? "nezjištěno") + @" ]";
      if (!MpsGlobals.noCheck && actualVer != null && MpsGlobals.verze != null && string.Compare(actualVer, MpsGlobals.verze, StringComparison.Ordinal) == 0)
        lblAS.ForeColor = System.Drawing.Color.Gray;
      else
        lblAS.ForeColor = System.Drawing.Color.White;
    }

    /// <summary>
    /// Sealed, so the Text assignments in the constructor cannot reach a further override.
    /// </summary>
    public sealed override string Text
    {
      get { return base.Text; }
      set { base.Text = value; }
    }

    private void next1_Click(object p_sender, EventArgs p_e)
    {
      // All three radio buttons share the form as parent, so at most one of these flags ends up
      // true.
      MpsGlobals.isTk = false;
      MpsGlobals.isWk = false;
      MpsGlobals.isAs = false;
      if (cbTK.Checked)
      {
        MpsGlobals.isTk = true;
      }
      if (cbWK.Checked)
      {
        MpsGlobals.isWk = true;
      }
      if (cbAS.Checked)
      {
        MpsGlobals.isAs = true;
      }
      MpsGlobals.form1 = this;

      if (!MpsGlobals.isAs && !MpsGlobals.isTk && !MpsGlobals.isWk)
      {
        MpsGlobals.Warning("Není vybrán žádný produkt", "Proveďte výběr produktu");
        return;
      }

      MpsGlobals.form1 = this;
      Hide();

      // Reuses a Form2 kept from an earlier Next click; any change of choice nulls it, so a new
      // selection always gets a new Form2.
      if (MpsGlobals.form2 != null)
        MpsGlobals.form2.Show();
      else
      {
        Form2 form2 = new Form2();
        form2.Show();
      }
    }

    private void cbTK_CheckedChanged(object p_sender, EventArgs p_e)
    {
      next1.Enabled = cbTK.Checked || cbAS.Checked || cbWK.Checked;
      next1.ForeColor = System.Drawing.Color.Black;
      // Drops the cached Form2 so it is rebuilt for the new choice.
      MpsGlobals.form2 = null;
    }

    private void cbWK_CheckedChanged(object p_sender, EventArgs p_e)
    {
      next1.Enabled = cbTK.Checked || cbAS.Checked || cbWK.Checked;
      next1.ForeColor = System.Drawing.Color.Black;
      MpsGlobals.form2 = null;
    }

    private void cbAS_CheckedChanged(object p_sender, EventArgs p_e)
    {
      next1.Enabled = cbTK.Checked || cbAS.Checked || cbWK.Checked;
      next1.ForeColor = System.Drawing.Color.Black;
      MpsGlobals.form2 = null;
    }

    private void Form1_FormClosing(object sender, FormClosingEventArgs e)
    {
      // Closing this form ends the whole application, including any hidden forms.
      Application.Exit();
    }

    private void llOdkazNaMaPSetup_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // Opens the address stored in the constructor.
      Process.Start(e.Link.LinkData.ToString());
    }

    private void btnSetting_Click(object sender, EventArgs e)
    {

    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Each SetChildIndex call moves a control to the front, so the last one called, lblAS, ends up
    /// on top.
    /// </summary>
    private void InitializeComponent()
    {
      this.cbTK = new RadioButton();
      this.cbWK = new RadioButton();
      this.cbAS = new RadioButton();
      this.label1 = new Label();
      this.next1 = new Button();
      this.llOdkazNaMaPSetup = new LinkLabel();
      this.lblInfoAktualizace = new Label();
      this.lblTK = new Label();
      this.lblWK = new Label();
      this.lblAS = new Label();
      this.SuspendLayout();
      // 
      // btnSetting
      // 
      this.btnSetting.Location = new System.Drawing.Point(12, 61);
      this.btnSetting.Click += new EventHandler(this.btnSetting_Click);
      // 
      // cbTK
      // 
      this.cbTK.AutoSize = true;
      this.cbTK.BackColor = System.Drawing.Color.Transparent;
      this.cbTK.ForeColor = System.Drawing.Color.White;
      this.cbTK.Location = new System.Drawing.Point(170, 123);
      this.cbTK.Name = "cbTK";
      this.cbTK.Size = new System.Drawing.Size(51, 17);
      this.cbTK.TabIndex = 1;
      this.cbTK.Text = "cbTK";
      this.cbTK.UseVisualStyleBackColor = false;
      this.cbTK.CheckedChanged += new EventHandler(this.cbTK_CheckedChanged);
      // 
      // cbWK
      // 
      this.cbWK.AutoSize = true;
      this.cbWK.BackColor = System.Drawing.Color.Transparent;
      this.cbWK.ForeColor = System.Drawing.Color.White;
      this.cbWK.Location = new System.Drawing.Point(170, 158);
      this.cbWK.Name = "cbWK";
      this.cbWK.Size = new System.Drawing.Size(55, 17);
      this.cbWK.TabIndex = 2;
      this.cbWK.Text = "cbWK";
      this.cbWK.UseVisualStyleBackColor = false;
      this.cbWK.CheckedChanged += new EventHandler(this.cbWK_CheckedChanged);
      // 
      // cbAS
      // 
      this.cbAS.AutoSize = true;
      this.cbAS.BackColor = System.Drawing.Color.Transparent;
      this.cbAS.ForeColor = System.Drawing.Color.White;
      this.cbAS.Location = new System.Drawing.Point(170, 191);
      this.cbAS.Name = "cbAS";
      this.cbAS.Size = new System.Drawing.Size(51, 17);
      this.cbAS.TabIndex = 3;
      this.cbAS.Text = "cbAS";
      this.cbAS.UseVisualStyleBackColor = false;
      this.cbAS.CheckedChanged += new EventHandler(this.cbAS_CheckedChanged);
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.BackColor = System.Drawing.Color.Transparent;
      this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
      this.label1.ForeColor = System.Drawing.Color.White;
      this.label1.Location = new System.Drawing.Point(140, 81);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(206, 18);
      this.label1.TabIndex = 4;
      this.label1.Text = "Vyberte produkt / produkty";
      // 
      // next1
      // 
      this.next1.BackColor = System.Drawing.Color.Transparent;
      this.next1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
      this.next1.ForeColor = System.Drawing.Color.Black;
      this.next1.Location = new System.Drawing.Point(612, 425);
      this.next1.Name = "next1";
      this.next1.Size = new System.Drawing.Size(128, 23);
      this.next1.TabIndex = 5;
      this.next1.Text = "Další";
      this.next1.UseVisualStyleBackColor = false;
      this.next1.Click += new EventHandler(this.next1_Click);
      // 
      // llOdkazNaMaPSetup
      // 
      this.llOdkazNaMaPSetup.AutoSize = true;
      this.llOdkazNaMaPSetup.BackColor = System.Drawing.Color.Transparent;
      this.llOdkazNaMaPSetup.LinkColor = System.Drawing.Color.White;
      this.llOdkazNaMaPSetup.Location = new System.Drawing.Point(13, 435);
      this.llOdkazNaMaPSetup.Name = "llOdkazNaMaPSetup";
      this.llOdkazNaMaPSetup.Size = new System.Drawing.Size(97, 13);
      this.llOdkazNaMaPSetup.TabIndex = 1;
      this.llOdkazNaMaPSetup.TabStop = true;
      this.llOdkazNaMaPSetup.Text = "Odkaz na příručku";
      this.llOdkazNaMaPSetup.VisitedLinkColor = System.Drawing.Color.White;
      this.llOdkazNaMaPSetup.LinkClicked += new LinkLabelLinkClickedEventHandler(this.llOdkazNaMaPSetup_LinkClicked);
      // 
      // lblInfoAktualizace
      // 
      this.lblInfoAktualizace.AutoSize = true;
      this.lblInfoAktualizace.BackColor = System.Drawing.Color.Transparent;
      this.lblInfoAktualizace.ForeColor = System.Drawing.Color.White;
      this.lblInfoAktualizace.Location = new System.Drawing.Point(13, 400);
      this.lblInfoAktualizace.Name = "lblInfoAktualizace";
      this.lblInfoAktualizace.Size = new System.Drawing.Size(0, 13);
      this.lblInfoAktualizace.TabIndex = 2;
      // 
      // lblTK
      // 
      this.lblTK.AutoSize = true;
      this.lblTK.BackColor = System.Drawing.Color.Transparent;
      this.lblTK.ForeColor = System.Drawing.Color.White;
      this.lblTK.Location = new System.Drawing.Point(320, 125);
      this.lblTK.Name = "lblTK";
      this.lblTK.Size = new System.Drawing.Size(13, 13);
      this.lblTK.TabIndex = 3;
      this.lblTK.Text = "_";
      // 
      // lblWK
      // 
      this.lblWK.AutoSize = true;
      this.lblWK.BackColor = System.Drawing.Color.Transparent;
      this.lblWK.ForeColor = System.Drawing.Color.White;
      this.lblWK.Location = new System.Drawing.Point(320, 162);
      this.lblWK.Name = "lblWK";
      this.lblWK.Size = new System.Drawing.Size(13, 13);
      this.lblWK.TabIndex = 4;
      this.lblWK.Text = "_";
      // 
      // lblAS
      // 
      this.lblAS.AutoSize = true;
      this.lblAS.BackColor = System.Drawing.Color.Transparent;
      this.lblAS.ForeColor = System.Drawing.Color.White;
      this.lblAS.Location = new System.Drawing.Point(320, 195);
      this.lblAS.Name = "lblAS";
      this.lblAS.Size = new System.Drawing.Size(13, 13);
      this.lblAS.TabIndex = 5;
      this.lblAS.Text = "_";
      // 
      // Form1
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.ClientSize = new System.Drawing.Size(752, 460);
      this.Controls.Add(this.lblAS);
      this.Controls.Add(this.lblWK);
      this.Controls.Add(this.lblTK);
      this.Controls.Add(this.lblInfoAktualizace);
      this.Controls.Add(this.llOdkazNaMaPSetup);
      this.Controls.Add(this.cbAS);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.cbWK);
      this.Controls.Add(this.next1);
      this.Controls.Add(this.cbTK);
      this.ForeColor = System.Drawing.Color.Black;
      this.Name = "Form1";
      this.FormClosing += new FormClosingEventHandler(this.Form1_FormClosing);
      this.Load += new EventHandler(this.Form1_Load);
      this.Shown += new EventHandler(this.Form1_Shown);
      this.Controls.SetChildIndex(this.btnSetting, 0);
      this.Controls.SetChildIndex(this.cbTK, 0);
      this.Controls.SetChildIndex(this.next1, 0);
      this.Controls.SetChildIndex(this.cbWK, 0);
      this.Controls.SetChildIndex(this.label1, 0);
      this.Controls.SetChildIndex(this.cbAS, 0);
      this.Controls.SetChildIndex(this.llOdkazNaMaPSetup, 0);
      this.Controls.SetChildIndex(this.lblInfoAktualizace, 0);
      this.Controls.SetChildIndex(this.lblTK, 0);
      this.Controls.SetChildIndex(this.lblWK, 0);
      this.Controls.SetChildIndex(this.lblAS, 0);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
