/*
 * Lets the user pick the folders of two portal instances and moves between wizard steps. The
 * constructor calls RegistrMaPSetup.Prtl_Load only when both MpsGlobals paths are blank, then
 * fills the boxes from those globals. Next requires at least one folder, stores both trimmed paths
 * back into the globals, records this form in MpsGlobals.formWk3, hides it and shows Form4; Back
 * does the same without storing and shows Form2. Either way, the existing MpsGlobals instance of
 * the next form is reused if there is one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MaPSetup.CodeBehind.Classes;
using MaPSetup.GUI.Base;

namespace MaPSetup.GUI.General
{
    /// <summary>
    /// The portal's third step: the folders of its two instances.
    /// </summary>
    public class FormWk3 : SettingsExtendedForm
    {
        private Label label1;
        private Label lblInstance1;
        private TextBox tbInstance1;
        private Button btnInstance1;
        private Label lblInstance2;
        private TextBox tbInstance2;
        private Button btnInstance2;
        private Button btnZpet;
        private Button btnDalsi;
        private FolderBrowserDialog folderBrowserDialog1;

        public FormWk3()
        {
            InitializeComponent();
            Text = "MaPSetup - Instance portálu - verze: " + Application.ProductVersion;
            if (MpsGlobals.IsAdministrator() == true)
                Text += " [ Administrátor ] ";

            // Paths already set in the globals are never replaced by the load; the boxes then show
            // whatever the globals hold after it.
            if (string.IsNullOrWhiteSpace(MpsGlobals.wkPath1) && string.IsNullOrWhiteSpace(MpsGlobals.wkPath2))
                RegistrMaPSetup.Prtl_Load();
            tbInstance1.Text = MpsGlobals.wkPath1;
            tbInstance2.Text = MpsGlobals.wkPath2;
        }

        private void btnDalsi_Click(object sender, EventArgs e)
        {
            // One filled folder is enough, and only two blank boxes stop the step.
            if (string.IsNullOrWhiteSpace(tbInstance1.Text) && string.IsNullOrWhiteSpace(tbInstance2.Text))
            {
                MpsGlobals.Warning("Není zadán adresář žádné instance portálu", "Zadejte adresář instance");
                return;
            }

            // Trailing slashes are trimmed as for /INSTANCE1 and /INSTANCE2.
            MpsGlobals.wkPath1 = tbInstance1.Text.Trim().TrimEnd(new char[] { '\\', '/' });
            // For example, " D:\Portal\Inst2\ " is stored as "D:\Portal\Inst2", and a blank box is
            // stored as an empty string.
            MpsGlobals.wkPath2 = tbInstance2.Text.Trim().TrimEnd(new char[] { '\\', '/' });
            MpsGlobals.formWk3 = this;
            Hide();
            (MpsGlobals.form4 ?? new Form4()).Show();
        }

        private void btnZpet_Click(object sender, EventArgs e)
        {
            MpsGlobals.formWk3 = this;
            Hide();
            (MpsGlobals.form2 ?? new Form2()).Show();
        }

        private void btnInstance_Click(object sender, EventArgs e)
        {
            // Both browse buttons share this handler, and the sender decides which box is filled;
            // Cancel leaves the text as it was.
            TextBox tb = sender == btnInstance1 ? tbInstance1 : tbInstance2;
            folderBrowserDialog1.SelectedPath = tb.Text;
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
                tb.Text = folderBrowserDialog1.SelectedPath;
        }

        private void FormWk3_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing this window ends the whole application rather than only this step.
            Application.Exit();
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.lblInstance1 = new Label();
            this.tbInstance1 = new TextBox();
            this.btnInstance1 = new Button();
            this.lblInstance2 = new Label();
            this.tbInstance2 = new TextBox();
            this.btnInstance2 = new Button();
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
            this.label1.Font = new Font("Microsoft Sans Serif", 11.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.label1.ForeColor = Color.White;
            this.label1.Location = new Point(140, 81);
            this.label1.Name = "label1";
            this.label1.Text = "Adresáře instancí portálu";
            // 
            // lblInstance1
            // 
            this.lblInstance1.AutoSize = true;
            this.lblInstance1.BackColor = Color.Transparent;
            this.lblInstance1.ForeColor = Color.White;
            this.lblInstance1.Location = new Point(140, 126);
            this.lblInstance1.Name = "lblInstance1";
            this.lblInstance1.Text = "Instance portálu 1:";
            // 
            // tbInstance1
            // 
            this.tbInstance1.Location = new Point(260, 123);
            this.tbInstance1.Name = "tbInstance1";
            this.tbInstance1.Size = new Size(400, 20);
            this.tbInstance1.TabIndex = 1;
            // 
            // btnInstance1
            // 
            this.btnInstance1.Location = new Point(666, 122);
            this.btnInstance1.Name = "btnInstance1";
            this.btnInstance1.Size = new Size(30, 22);
            this.btnInstance1.TabIndex = 2;
            this.btnInstance1.Text = "..";
            this.btnInstance1.Click += new EventHandler(this.btnInstance_Click);
            // 
            // lblInstance2
            // 
            this.lblInstance2.AutoSize = true;
            this.lblInstance2.BackColor = Color.Transparent;
            this.lblInstance2.ForeColor = Color.White;
            this.lblInstance2.Location = new Point(140, 161);
            this.lblInstance2.Name = "lblInstance2";
            this.lblInstance2.Text = "Instance portálu 2:";
            // 
            // tbInstance2
            // 
            this.tbInstance2.Location = new Point(260, 158);
            this.tbInstance2.Name = "tbInstance2";
            this.tbInstance2.Size = new Size(400, 20);
            this.tbInstance2.TabIndex = 3;
            // 
            // btnInstance2
            // 
            this.btnInstance2.Location = new Point(666, 157);
            this.btnInstance2.Name = "btnInstance2";
            this.btnInstance2.Size = new Size(30, 22);
            this.btnInstance2.TabIndex = 4;
            this.btnInstance2.Text = "..";
            this.btnInstance2.Click += new EventHandler(this.btnInstance_Click);
            // 
            // btnZpet
            // 
            this.btnZpet.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.btnZpet.Location = new Point(478, 425);
            this.btnZpet.Name = "btnZpet";
            this.btnZpet.Size = new Size(128, 23);
            this.btnZpet.TabIndex = 5;
            this.btnZpet.Text = "Zpět";
            this.btnZpet.Click += new EventHandler(this.btnZpet_Click);
            // 
            // btnDalsi
            // 
            this.btnDalsi.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.btnDalsi.Location = new Point(612, 425);
            this.btnDalsi.Name = "btnDalsi";
            this.btnDalsi.Size = new Size(128, 23);
            this.btnDalsi.TabIndex = 6;
            this.btnDalsi.Text = "Další";
            this.btnDalsi.Click += new EventHandler(this.btnDalsi_Click);
            // 
            // FormWk3
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.ClientSize = new Size(752, 460);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblInstance1);
            this.Controls.Add(this.tbInstance1);
            this.Controls.Add(this.btnInstance1);
            this.Controls.Add(this.lblInstance2);
            this.Controls.Add(this.tbInstance2);
            this.Controls.Add(this.btnInstance2);
            this.Controls.Add(this.btnZpet);
            this.Controls.Add(this.btnDalsi);
            this.Name = "FormWk3";
            this.FormClosing += new FormClosingEventHandler(this.FormWk3_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
