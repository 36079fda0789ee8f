namespace SYREVIK
{
    partial class License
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
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.btnRegister = new System.Windows.Forms.Button();
            this.txtRegistered = new System.Windows.Forms.TextBox();
            this.txtRegister = new System.Windows.Forms.TextBox();
            this.wbLicense = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Meiryo UI", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label2.Location = new System.Drawing.Point(9, 575);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(216, 19);
            this.label2.TabIndex = 8;
            this.label2.Text = "現在登録されているライセンスキー";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Meiryo UI", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label1.Location = new System.Drawing.Point(9, 509);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(94, 19);
            this.label1.TabIndex = 9;
            this.label1.Text = "ライセンスキー";
            // 
            // btnRegister
            // 
            this.btnRegister.Location = new System.Drawing.Point(381, 519);
            this.btnRegister.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.btnRegister.Name = "btnRegister";
            this.btnRegister.Size = new System.Drawing.Size(103, 46);
            this.btnRegister.TabIndex = 6;
            this.btnRegister.Text = "使用条項に同意してライセンス登録";
            this.btnRegister.UseVisualStyleBackColor = true;
            this.btnRegister.Click += new System.EventHandler(this.btnRegister_Click);
            // 
            // txtRegistered
            // 
            this.txtRegistered.Location = new System.Drawing.Point(13, 598);
            this.txtRegistered.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtRegistered.Name = "txtRegistered";
            this.txtRegistered.ReadOnly = true;
            this.txtRegistered.Size = new System.Drawing.Size(362, 19);
            this.txtRegistered.TabIndex = 7;
            // 
            // txtRegister
            // 
            this.txtRegister.Location = new System.Drawing.Point(13, 532);
            this.txtRegister.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtRegister.Name = "txtRegister";
            this.txtRegister.Size = new System.Drawing.Size(362, 19);
            this.txtRegister.TabIndex = 5;
            // 
            // wbLicense
            // 
            this.wbLicense.AllowWebBrowserDrop = false;
            this.wbLicense.IsWebBrowserContextMenuEnabled = false;
            this.wbLicense.Location = new System.Drawing.Point(9, 9);
            this.wbLicense.Margin = new System.Windows.Forms.Padding(0);
            this.wbLicense.MinimumSize = new System.Drawing.Size(23, 25);
            this.wbLicense.Name = "wbLicense";
            this.wbLicense.Size = new System.Drawing.Size(504, 480);
            this.wbLicense.TabIndex = 10;
            this.wbLicense.Url = new System.Uri("", System.UriKind.Relative);
            this.wbLicense.WebBrowserShortcutsEnabled = false;
            // 
            // License
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(520, 632);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnRegister);
            this.Controls.Add(this.txtRegistered);
            this.Controls.Add(this.txtRegister);
            this.Controls.Add(this.wbLicense);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "License";
            this.Text = "ライセンス";
            this.Load += new System.EventHandler(this.License_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnRegister;
        private System.Windows.Forms.TextBox txtRegistered;
        private System.Windows.Forms.TextBox txtRegister;
        private System.Windows.Forms.WebBrowser wbLicense;
    }
}
