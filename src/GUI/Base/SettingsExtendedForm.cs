using System;
using System.Drawing;
using System.Windows.Forms;
using MaPSetup.GUI.Extra;

namespace MaPSetup.GUI.Base
{
    /// <summary>
    /// Base of every step and dialog: the dark background with white labels on it, and the
    /// Nastavení button that opens the proxy settings. Derived forms move or hide the button.
    /// </summary>
    public class SettingsExtendedForm : Form
    {
        protected Button btnSetting;

        public SettingsExtendedForm()
        {
            this.btnSetting = new Button();
            this.SuspendLayout();
            // 
            // btnSetting
            // 
            this.btnSetting.Location = new Point(12, 12);
            this.btnSetting.Name = "btnSetting";
            this.btnSetting.Size = new Size(128, 23);
            this.btnSetting.TabIndex = 0;
            this.btnSetting.Text = "Nastavení";
            this.btnSetting.UseVisualStyleBackColor = true;
            this.btnSetting.Click += new EventHandler(this.btnSetting_Click);
            // 
            // SettingsExtendedForm
            // 
            this.BackgroundImage = Properties.Resources.map_setup_background;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Controls.Add(this.btnSetting);
            this.ResumeLayout(false);
        }

        private void btnSetting_Click(object sender, EventArgs e)
        {
            using (ProxySetting proxySetting = new ProxySetting())
            {
                proxySetting.ShowDialog(this);
            }
        }
    }
}
