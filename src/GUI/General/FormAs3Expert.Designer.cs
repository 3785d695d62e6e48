namespace MaPSetup.GUI.General
{
    partial class FormAs3Expert
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.DataGridView dgvTabulka;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnTest;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Button btn_add;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tb_path;
        private System.Windows.Forms.Button btn_folder;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btn_rem;
        
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.dgvTabulka = new System.Windows.Forms.DataGridView();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnTest = new System.Windows.Forms.Button();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.btnBack = new System.Windows.Forms.Button();
            this.btn_add = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.tb_path = new System.Windows.Forms.TextBox();
            this.btn_folder = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.btn_rem = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgvTabulka)).BeginInit();
            this.SuspendLayout();
            // 
            // dgvTabulka
            // 
            this.dgvTabulka.AllowUserToAddRows = false;
            this.dgvTabulka.AllowUserToDeleteRows = false;
            this.dgvTabulka.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvTabulka.Location = new System.Drawing.Point(12, 108);
            this.dgvTabulka.Name = "dgvTabulka";
            this.dgvTabulka.Size = new System.Drawing.Size(928, 267);
            this.dgvTabulka.TabIndex = 1;
            this.dgvTabulka.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvTabulka_CellClick);
            this.dgvTabulka.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.dgvTabulka_CellValidating);
            this.dgvTabulka.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvTabulka_CellValueChanged);
            this.dgvTabulka.RowEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvTabulka_RowEnter);
            // 
            // btnNext
            // 
            this.btnNext.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.btnNext.ForeColor = System.Drawing.Color.Black;
            this.btnNext.Location = new System.Drawing.Point(812, 435);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(128, 23);
            this.btnNext.TabIndex = 12;
            this.btnNext.Text = "Další";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // btnTest
            // 
            this.btnTest.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.btnTest.ForeColor = System.Drawing.Color.Black;
            this.btnTest.Location = new System.Drawing.Point(653, 435);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(116, 23);
            this.btnTest.TabIndex = 13;
            this.btnTest.Text = "Otestovat";
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // btnBack
            // 
            this.btnBack.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.btnBack.ForeColor = System.Drawing.Color.Black;
            this.btnBack.Location = new System.Drawing.Point(15, 433);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(118, 23);
            this.btnBack.TabIndex = 14;
            this.btnBack.Text = "Zpět";
            this.btnBack.UseVisualStyleBackColor = true;
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // btn_add
            // 
            this.btn_add.Location = new System.Drawing.Point(17, 384);
            this.btn_add.Name = "btn_add";
            this.btn_add.Size = new System.Drawing.Size(116, 23);
            this.btn_add.TabIndex = 15;
            this.btn_add.Text = "Přidat instanci";
            this.btn_add.UseVisualStyleBackColor = true;
            this.btn_add.Click += new System.EventHandler(this.btn_add_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(14, 61);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(150, 13);
            this.label1.TabIndex = 16;
            this.label1.Text = "Složka pro aplikační server(y):";
            // 
            // tb_path
            // 
            this.tb_path.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.tb_path.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tb_path.Enabled = false;
            this.tb_path.Location = new System.Drawing.Point(167, 58);
            this.tb_path.Name = "tb_path";
            this.tb_path.Size = new System.Drawing.Size(468, 20);
            this.tb_path.TabIndex = 17;
            // 
            // btn_folder
            // 
            this.btn_folder.Enabled = false;
            this.btn_folder.Location = new System.Drawing.Point(636, 57);
            this.btn_folder.Name = "btn_folder";
            this.btn_folder.Size = new System.Drawing.Size(26, 22);
            this.btn_folder.TabIndex = 18;
            this.btn_folder.Text = "..";
            this.btn_folder.UseVisualStyleBackColor = true;
            this.btn_folder.Click += new System.EventHandler(this.btn_folder_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.ForeColor = System.Drawing.Color.White;
            this.label2.Location = new System.Drawing.Point(14, 92);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(364, 13);
            this.label2.TabIndex = 19;
            this.label2.Text = "Seznam instancí aplikačních serverů (počet databází = počet instancí AS):";
            // 
            // btn_rem
            // 
            this.btn_rem.Location = new System.Drawing.Point(150, 384);
            this.btn_rem.Name = "btn_rem";
            this.btn_rem.Size = new System.Drawing.Size(116, 23);
            this.btn_rem.TabIndex = 20;
            this.btn_rem.Text = "Odebrat instanci";
            this.btn_rem.UseVisualStyleBackColor = true;
            this.btn_rem.Click += new System.EventHandler(this.btn_rem_Click);
            // 
            // FormAs3Expert
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(952, 461);
            this.Controls.Add(this.btn_rem);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btn_folder);
            this.Controls.Add(this.tb_path);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btn_add);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.dgvTabulka);
            this.MaximumSize = new System.Drawing.Size(968, 500);
            this.MinimumSize = new System.Drawing.Size(968, 500);
            this.Name = "FormAs3Expert";
            this.Text = "FormAS3Expert";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormAS3Expert_FormClosing);
            this.Load += new System.EventHandler(this.FormAS3Expert_Load);
            this.Controls.SetChildIndex(this.btnSetting, 0);
            this.Controls.SetChildIndex(this.dgvTabulka, 0);
            this.Controls.SetChildIndex(this.btnNext, 0);
            this.Controls.SetChildIndex(this.btnTest, 0);
            this.Controls.SetChildIndex(this.btnBack, 0);
            this.Controls.SetChildIndex(this.btn_add, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.tb_path, 0);
            this.Controls.SetChildIndex(this.btn_folder, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.btn_rem, 0);
            ((System.ComponentModel.ISupportInitialize)(this.dgvTabulka)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
