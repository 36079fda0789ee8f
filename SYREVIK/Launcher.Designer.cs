namespace SYREVIK
{
    partial class Launcher
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.wbTopMain = new System.Windows.Forms.WebBrowser();
            this.btnLicenseReg = new System.Windows.Forms.Button();
            this.btnAppLauncher = new System.Windows.Forms.Button();
            this.btnVerUp = new System.Windows.Forms.Button();
            this.lblExpire = new System.Windows.Forms.Label();
            this.lblLength = new System.Windows.Forms.Label();
            this.lblAbc = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // wbTopMain
            // 
            this.wbTopMain.AllowWebBrowserDrop = false;
            this.wbTopMain.IsWebBrowserContextMenuEnabled = false;
            this.wbTopMain.Location = new System.Drawing.Point(9, 9);
            this.wbTopMain.Margin = new System.Windows.Forms.Padding(0);
            this.wbTopMain.MinimumSize = new System.Drawing.Size(23, 25);
            this.wbTopMain.Name = "wbTopMain";
            this.wbTopMain.ScrollBarsEnabled = false;
            this.wbTopMain.Size = new System.Drawing.Size(640, 220);
            this.wbTopMain.TabIndex = 2;
            this.wbTopMain.Url = new System.Uri("", System.UriKind.Relative);
            this.wbTopMain.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.wbTopMain_DocumentCompleted);
            this.wbTopMain.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.wbTopMain_Navigated);
            // 
            // btnLicenseReg
            // 
            this.btnLicenseReg.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLicenseReg.Font = new System.Drawing.Font("Meiryo UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.btnLicenseReg.Location = new System.Drawing.Point(311, 264);
            this.btnLicenseReg.Name = "btnLicenseReg";
            this.btnLicenseReg.Size = new System.Drawing.Size(166, 62);
            this.btnLicenseReg.TabIndex = 3;
            this.btnLicenseReg.Text = "ライセンス登録";
            this.btnLicenseReg.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btnLicenseReg.UseVisualStyleBackColor = true;
            this.btnLicenseReg.Click += new System.EventHandler(this.btnLicenseReg_Click);
            // 
            // btnAppLauncher
            // 
            this.btnAppLauncher.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAppLauncher.Enabled = false;
            this.btnAppLauncher.Font = new System.Drawing.Font("Meiryo UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.btnAppLauncher.Location = new System.Drawing.Point(483, 264);
            this.btnAppLauncher.Name = "btnAppLauncher";
            this.btnAppLauncher.Size = new System.Drawing.Size(166, 62);
            this.btnAppLauncher.TabIndex = 4;
            this.btnAppLauncher.Text = "起動";
            this.btnAppLauncher.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btnAppLauncher.UseVisualStyleBackColor = true;
            this.btnAppLauncher.Click += new System.EventHandler(this.btnAppLauncher_Click);
            // 
            // btnVerUp
            // 
            this.btnVerUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnVerUp.Font = new System.Drawing.Font("Meiryo UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.btnVerUp.ForeColor = System.Drawing.Color.FromArgb(240, 0, 0);
            this.btnVerUp.Location = new System.Drawing.Point(9, 264);
            this.btnVerUp.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.btnVerUp.Name = "btnVerUp";
            this.btnVerUp.Size = new System.Drawing.Size(296, 62);
            this.btnVerUp.TabIndex = 5;
            this.btnVerUp.Text = "新しいバージョンがリリースされています！";
            this.btnVerUp.UseVisualStyleBackColor = true;
            this.btnVerUp.Click += new System.EventHandler(this.btnVerUp_Click);
            // 
            // lblExpire
            // 
            this.lblExpire.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblExpire.AutoSize = true;
            this.lblExpire.Location = new System.Drawing.Point(12, 330);
            this.lblExpire.Name = "lblExpire";
            this.lblExpire.Size = new System.Drawing.Size(287, 15);
            this.lblExpire.TabIndex = 6;
            this.lblExpire.Text = "現在のライセンスは2016-01-31までダウンロード可能です。";
            // 
            // lblLength
            // 
            this.lblLength.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lblLength.AutoSize = true;
            this.lblLength.Location = new System.Drawing.Point(605, 330);
            this.lblLength.Name = "lblLength";
            this.lblLength.Size = new System.Drawing.Size(14, 15);
            this.lblLength.TabIndex = 7;
            this.lblLength.Text = "0";
            this.lblLength.Visible = false;
            // 
            // lblAbc
            // 
            this.lblAbc.Location = new System.Drawing.Point(0, 0);
            this.lblAbc.Name = "lblAbc";
            this.lblAbc.Size = new System.Drawing.Size(100, 15);
            this.lblAbc.TabIndex = 7;
            this.lblAbc.Text = "abcdefghijklmnopqrstuvwxyz";
            this.lblAbc.Visible = false;
            // 
            // Launcher
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(658, 349);
            this.Controls.Add(this.lblAbc);
            this.Controls.Add(this.lblLength);
            this.Controls.Add(this.lblExpire);
            this.Controls.Add(this.btnVerUp);
            this.Controls.Add(this.btnLicenseReg);
            this.Controls.Add(this.btnAppLauncher);
            this.Controls.Add(this.wbTopMain);
            this.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Launcher";
            this.Text = "Launcher";
            this.Load += new System.EventHandler(this.Launcher_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.WebBrowser wbTopMain;
        private System.Windows.Forms.Button btnLicenseReg;
        private System.Windows.Forms.Button btnAppLauncher;
        private System.Windows.Forms.Button btnVerUp;
        private System.Windows.Forms.Label lblExpire;
        private System.Windows.Forms.Label lblLength;
        private System.Windows.Forms.Label lblAbc;
    }
}
