/*
 * Licence registration dialog. It shows the terms page from auth.info.kiyaku and the key stored
 * under [localinfo] licence in local.ini, then sends a newly typed key to auth.RegisterLicense. On
 * a Regular, Expire or ExpireUse result the key is written back to that ini entry and the dialog
 * disposes itself. The caller must set auth before the form loads, because License_Load reads it.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace SYREVIK
{
    public partial class License : Form
    {
        public authCheck auth;
        public string appLocalIni = "local.ini";
        public string fullpathAppLocalIni;
        public string licelceUrl;
        public License()
        {
            InitializeComponent();

            // Resolved against the current working directory at construction, which need not be
            // the executable's folder.
            fullpathAppLocalIni = Path.GetFullPath(appLocalIni);
        }

        private void License_Load(object sender, EventArgs e)
        {
            licelceUrl = auth.info.kiyaku;

            StringBuilder licence = new StringBuilder(1024);
            // Reads at most 1024 characters; a missing file or entry yields the empty default, and
            // txtRegistered then stays empty.
            Win32API.kernel32.GetPrivateProfileString("localinfo", "licence", "", licence, (uint)licence.Capacity, fullpathAppLocalIni);
            if (!String.IsNullOrWhiteSpace(licence.ToString()))
            {
                txtRegistered.Text = licence.ToString();
            }

            // Appending the tick count makes each load request a distinct URL.
            string url = licelceUrl + "?t=" + Misc.GetTickCount().ToString();
            wbLicense.Navigate(url);

            // WebAPIに問合せて有効なら、登録されたライセンスを表示
            bool licese = auth.initApp();
            // The stored key stays visible only when the server accepts it or reports ExpireUse.
            if (!licese)
            {
                if (auth.lastReason != LicenseReason.ExpireUse)
                {
                    txtRegistered.Text = "";
                }
            }
        }
        
        private void btnRegister_Click(object sender, EventArgs e)
        {
            // 登録ボタンクリック
            string licence = txtRegister.Text;
            if (String.IsNullOrWhiteSpace(licence))
            {
                return;
            }

            // WebAPIに問合せて使えるかどうか...
            var result = auth.RegisterLicense(licence);

            // Any reason not listed here leaves the dialog open with no message.
            switch ((LicenseReason)result.reason)
            {
                case LicenseReason.WebApiError:
                    MessageBox.Show(String.Format("ライセンスの登録に失敗しました。[{0}]", result.reason), "ライセンス登録", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                case LicenseReason.Regular:
                case LicenseReason.Expire:
                case LicenseReason.ExpireUse:
                    {
                        string oldlicence = "";
                        StringBuilder licence2 = new StringBuilder(1024);
                        Win32API.kernel32.GetPrivateProfileString("localinfo", "licence", "", licence2, (uint)licence2.Capacity, fullpathAppLocalIni);
                        if (!String.IsNullOrWhiteSpace(licence2.ToString()))
                        {
                            oldlicence = licence2.ToString();
                        }

                        // Replaces any earlier stored key; this ini entry is what License_Load
                        // shows next time.
                        Win32API.kernel32.WritePrivateProfileString("localinfo", "licence", licence, fullpathAppLocalIni);

                        bool dialog = oldlicence.Equals(licence);
                        txtRegistered.Text = licence;

                        MessageBox.Show(String.Format("ライセンスが登録されました"), "ライセンス登録", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                        // Disposing closes the modal dialog and returns control to
                        // btnLicenseReg_Click, which rechecks the licence.
                        Dispose();
                    }    
                    return;
                // A transfer refusal keeps the dialog open so the key can be tried again later.
                case LicenseReason.WebApiTransferError:
                    MessageBox.Show(String.Format("ライセンスの登録に失敗しました。[{0}]\r\nライセンスの移行は一定時間行えません。\r\n24時間程おいて再度お試し下さい。", result.reason), "ライセンス登録", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
            }
        }
    }
}
