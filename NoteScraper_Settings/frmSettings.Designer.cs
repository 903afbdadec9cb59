namespace NoteScraper_Settings
{
    partial class frmSettings
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSettings));
            this.pbGroup1 = new System.Windows.Forms.PictureBox();
            this.pbGroup2 = new System.Windows.Forms.PictureBox();
            this.pbGroup3 = new System.Windows.Forms.PictureBox();
            this.pbGroup4 = new System.Windows.Forms.PictureBox();
            this.gbSettings = new System.Windows.Forms.GroupBox();
            this.txtGroup4 = new System.Windows.Forms.TextBox();
            this.txtGroup3 = new System.Windows.Forms.TextBox();
            this.txtGroup2 = new System.Windows.Forms.TextBox();
            this.txtRecallMins = new System.Windows.Forms.TextBox();
            this.lblMins = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.txtGroup1 = new System.Windows.Forms.TextBox();
            this.lblEvery = new System.Windows.Forms.Label();
            this.lblTitleAutoDisp = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pbGroup1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbGroup2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbGroup3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbGroup4)).BeginInit();
            this.gbSettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // pbGroup1
            // 
            this.pbGroup1.Image = global::NoteScraper_Settings.Properties.Resources.group_1;
            this.pbGroup1.Location = new System.Drawing.Point(20, 31);
            this.pbGroup1.Name = "pbGroup1";
            this.pbGroup1.Size = new System.Drawing.Size(22, 22);
            this.pbGroup1.TabIndex = 0;
            this.pbGroup1.TabStop = false;
            // 
            // pbGroup2
            // 
            this.pbGroup2.Image = ((System.Drawing.Image)(resources.GetObject("pbGroup2.Image")));
            this.pbGroup2.Location = new System.Drawing.Point(20, 69);
            this.pbGroup2.Name = "pbGroup2";
            this.pbGroup2.Size = new System.Drawing.Size(22, 22);
            this.pbGroup2.TabIndex = 1;
            this.pbGroup2.TabStop = false;
            // 
            // pbGroup3
            // 
            this.pbGroup3.Image = ((System.Drawing.Image)(resources.GetObject("pbGroup3.Image")));
            this.pbGroup3.Location = new System.Drawing.Point(20, 107);
            this.pbGroup3.Name = "pbGroup3";
            this.pbGroup3.Size = new System.Drawing.Size(22, 22);
            this.pbGroup3.TabIndex = 2;
            this.pbGroup3.TabStop = false;
            // 
            // pbGroup4
            // 
            this.pbGroup4.Image = ((System.Drawing.Image)(resources.GetObject("pbGroup4.Image")));
            this.pbGroup4.Location = new System.Drawing.Point(20, 145);
            this.pbGroup4.Name = "pbGroup4";
            this.pbGroup4.Size = new System.Drawing.Size(22, 22);
            this.pbGroup4.TabIndex = 3;
            this.pbGroup4.TabStop = false;
            // 
            // gbSettings
            // 
            this.gbSettings.Controls.Add(this.lblTitleAutoDisp);
            this.gbSettings.Controls.Add(this.lblEvery);
            this.gbSettings.Controls.Add(this.txtRecallMins);
            this.gbSettings.Controls.Add(this.lblMins);
            this.gbSettings.Controls.Add(this.txtGroup4);
            this.gbSettings.Controls.Add(this.txtGroup3);
            this.gbSettings.Controls.Add(this.txtGroup2);
            this.gbSettings.Controls.Add(this.txtGroup1);
            this.gbSettings.Controls.Add(this.pbGroup1);
            this.gbSettings.Controls.Add(this.pbGroup4);
            this.gbSettings.Controls.Add(this.pbGroup2);
            this.gbSettings.Controls.Add(this.pbGroup3);
            this.gbSettings.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.gbSettings.Location = new System.Drawing.Point(16, 12);
            this.gbSettings.Name = "gbSettings";
            this.gbSettings.Size = new System.Drawing.Size(238, 260);
            this.gbSettings.TabIndex = 4;
            this.gbSettings.TabStop = false;
            this.gbSettings.Text = "Settings";
            this.gbSettings.Paint += new System.Windows.Forms.PaintEventHandler(this.gbSettings_Paint);
            // 
            // txtGroup4
            // 
            this.txtGroup4.Location = new System.Drawing.Point(66, 145);
            this.txtGroup4.MaxLength = 25;
            this.txtGroup4.Name = "txtGroup4";
            this.txtGroup4.Size = new System.Drawing.Size(150, 22);
            this.txtGroup4.TabIndex = 3;
            // 
            // txtGroup3
            // 
            this.txtGroup3.Location = new System.Drawing.Point(66, 107);
            this.txtGroup3.MaxLength = 25;
            this.txtGroup3.Name = "txtGroup3";
            this.txtGroup3.Size = new System.Drawing.Size(150, 22);
            this.txtGroup3.TabIndex = 2;
            // 
            // txtGroup2
            // 
            this.txtGroup2.Location = new System.Drawing.Point(66, 69);
            this.txtGroup2.MaxLength = 25;
            this.txtGroup2.Name = "txtGroup2";
            this.txtGroup2.Size = new System.Drawing.Size(150, 22);
            this.txtGroup2.TabIndex = 1;
            // 
            // txtRecallMins
            // 
            this.txtRecallMins.Location = new System.Drawing.Point(66, 223);
            this.txtRecallMins.MaxLength = 3;
            this.txtRecallMins.Name = "txtRecallMins";
            this.txtRecallMins.Size = new System.Drawing.Size(54, 22);
            this.txtRecallMins.TabIndex = 5;
            this.txtRecallMins.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtRecallMins_KeyPress);
            // 
            // lblMins
            // 
            this.lblMins.AutoSize = true;
            this.lblMins.Location = new System.Drawing.Point(122, 227);
            this.lblMins.Name = "lblMins";
            this.lblMins.Size = new System.Drawing.Size(41, 14);
            this.lblMins.TabIndex = 6;
            this.lblMins.Text = "Minutes";
            // 
            // btnClose
            // 
            this.btnClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnClose.Location = new System.Drawing.Point(178, 282);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(76, 24);
            this.btnClose.TabIndex = 8;
            this.btnClose.Text = "Cancel";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnOk
            // 
            this.btnOk.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnOk.Location = new System.Drawing.Point(90, 282);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(76, 24);
            this.btnOk.TabIndex = 8;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // txtGroup1
            // 
            this.txtGroup1.Location = new System.Drawing.Point(66, 32);
            this.txtGroup1.MaxLength = 25;
            this.txtGroup1.Name = "txtGroup1";
            this.txtGroup1.Size = new System.Drawing.Size(150, 22);
            this.txtGroup1.TabIndex = 0;
            // 
            // lblEvery
            // 
            this.lblEvery.AutoSize = true;
            this.lblEvery.Location = new System.Drawing.Point(20, 226);
            this.lblEvery.Name = "lblEvery";
            this.lblEvery.Size = new System.Drawing.Size(37, 14);
            this.lblEvery.TabIndex = 7;
            this.lblEvery.Text = "Every";
            // 
            // lblTitleAutoDisp
            // 
            this.lblTitleAutoDisp.AutoSize = true;
            this.lblTitleAutoDisp.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
            this.lblTitleAutoDisp.Location = new System.Drawing.Point(20, 199);
            this.lblTitleAutoDisp.Name = "lblTitleAutoDisp";
            this.lblTitleAutoDisp.Size = new System.Drawing.Size(186, 14);
            this.lblTitleAutoDisp.TabIndex = 8;
            this.lblTitleAutoDisp.Text = "Auto-Display after Browser Reload";
            // 
            // frmSettings
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(268, 314);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.gbSettings);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "frmSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Note Scraper Settings";
            this.Load += new System.EventHandler(this.frmSettings_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pbGroup1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbGroup2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbGroup3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbGroup4)).EndInit();
            this.gbSettings.ResumeLayout(false);
            this.gbSettings.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.PictureBox pbGroup1;
        private System.Windows.Forms.PictureBox pbGroup2;
        private System.Windows.Forms.PictureBox pbGroup3;
        private System.Windows.Forms.PictureBox pbGroup4;
        private System.Windows.Forms.GroupBox gbSettings;
        private System.Windows.Forms.TextBox txtGroup4;
        private System.Windows.Forms.TextBox txtGroup3;
        private System.Windows.Forms.TextBox txtGroup2;
        private System.Windows.Forms.TextBox txtRecallMins;
        private System.Windows.Forms.Label lblMins;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.TextBox txtGroup1;
        private System.Windows.Forms.Label lblEvery;
        private System.Windows.Forms.Label lblTitleAutoDisp;
    }
}
