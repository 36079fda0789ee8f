/*
 * Builds the launch window for the product. It sets the embedded browser's emulation entry,
 * authenticates through authCheck and loads the product's top page with a web key and a
 * regular-licence flag. It then enables or disables the launch button from three things: the
 * licence result, the expiry rule dated by the server, and the server's version numbers. The
 * caller reads launchAction after the form closes. The licence dialog uses the same authCheck
 * instance, and the buttons are re-evaluated after that dialog closes.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace SYREVIK
{
    public partial class Launcher : Form
    {
        /// <summary>
        /// Stays Close unless the launch button is pressed, so closing the window any other way
        /// reports Close to whoever showed this form, including closing via the update button.
        /// </summary>
        public LauncherResult launchAction = LauncherResult.Close;
        public appInfo appinfo;
        /// <summary>
        /// The same instance is handed to the License dialog, so registration there changes what
        /// initApp reports here.
        /// </summary>
        public authCheck auth;

        /// <summary>
        /// Writes the DWORD 11001 under the browser-emulation FeatureControl key, named after the
        /// running assembly's file name. The write is made once in the native view of HKLM and once
        /// under Wow6432Node. Each write is tried on its own: a missing key is skipped, and any
        /// exception, such as lacking write access to HKLM, is swallowed so the launcher still
        /// opens.
        /// </summary>
        public void RegistryInit()
        {
            // Only the file name is used as the value name, so the entry does not depend on the
            // install folder.
            string appname = Path.GetFileName(appinfo.asm.Location);
            try
            {
                RegistryKey regkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer\MAIN\FeatureControl\FEATURE_BROWSER_EMULATION", true);
                if (regkey != null)
                {
                    regkey.SetValue(appname, 11001, RegistryValueKind.DWord);
                    regkey.Close();
                }
            }
            catch (Exception) { }

            try
            {
                RegistryKey regkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Internet Explorer\MAIN\FeatureControl\FEATURE_BROWSER_EMULATION", true);
                if (regkey != null)
                {
                    regkey.SetValue(appname, 11001, RegistryValueKind.DWord);
                    regkey.Close();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Order matters: appinfo must be set before RegistryInit reads appinfo.asm, the registry
        /// entry is written before InitializeComponent creates wbTopMain, and auth.initApp must run
        /// before infoJson and lastReason are read below.
        /// </summary>
        public Launcher(appInfo info, authCheck auth)
        {
            appinfo = info;

            RegistryInit();
 
            InitializeComponent();

            // Stores the hidden alphabet label's designer width and its preferred width as
            // "width:preferred" in the hidden lblLength, before AutoSize is switched on and
            // changes that width.
            lblLength.Text = lblAbc.Width.ToString() + ":" + lblAbc.PreferredWidth.ToString();
            lblAbc.AutoSize = true;

            this.auth = auth;
            // アプリ初期化 +認証
            bool licese = this.auth.initApp();

            // Web表示
            Uri url = new Uri(appinfo.apptop+ "?wk=" + auth.GetWebkey() + "&r=" + ((auth.IsRegularLicense())?"1":"0"));
            // Navigation is asynchronous; the window is resized later in
            // wbTopMain_DocumentCompleted once the page has loaded.
            wbTopMain.Navigate(url);
           

            // Both dates come from infoJson, so the expiry test uses the server's "now" rather
            // than the local clock. They are read only when the server replied: without a reply
            // initApp has failed and launching is already refused.
            System.DateTime now = System.DateTime.MinValue;
            System.DateTime dlExpire = System.DateTime.MinValue;
            if (this.auth.infoJson != null)
            {
                now = System.DateTime.Parse((string)this.auth.infoJson["now"]);
                dlExpire = System.DateTime.Parse((string)this.auth.infoJson["dlexpire"]);
            }

            // アプリ起動できるかどうかを判定
            switch (appinfo.expireType)
            {
                // Under DlDisable the expiry date does not affect launching; only the result of
                // initApp counts.
                case ExpireType.DlDisable:
                    break;
                case ExpireType.AppDisable:
                    // The comparison is strict, so a server "now" equal to dlexpire still permits
                    // launch.
                    if (now > dlExpire)
                    {
                        licese = false;
                    }
                    break;
            }

            // =WebAPI
            if (!licese)
            {
                // ライセンスが認証されなかった場合も、試用で起動する場合、起動許可
                if (this.auth.lastReason == LicenseReason.ExpireUse)
                {
                    // A failed check with reason ExpireUse still permits launch; every other
                    // failure reason disables it.
                    btnAppLauncher.Enabled = true;
                }
                else
                {
                    btnAppLauncher.Enabled = false;
                }
            }
            else
            {
                btnAppLauncher.Enabled = true;
            }

            // バージョンチェック
            this.auth.GetVersionInfo();
            // Without product data from GetVersionInfo launching is refused, whatever the licence
            // result was.
            if (this.auth.productJson == null)
            {
                btnAppLauncher.Enabled = false;
            }
            else
            {
                // Only the assembly's Minor version is compared. Example: Minor 3 with newest 5
                // and denied 3 shows the update button and disables launch. Minor 5 with the same
                // numbers hides the button and leaves launch as the licence decided.
                int latestVersion = (int)this.auth.productJson["data"]["newest"];
                int deniedVersion = (int)this.auth.productJson["data"]["denied"];
                string dl = (string)this.auth.productJson["data"]["dlurl"];
                if (!String.IsNullOrWhiteSpace(dl))
                {
                    // A non-blank dlurl from the server replaces the address that btnVerUp_Click
                    // opens.
                    appinfo.download = dl;
                }
                if (info.asm.GetName().Version.Minor < latestVersion)
                {
                    btnVerUp.Visible = true;
                }
                else
                {
                    btnVerUp.Visible = false;
                }
                // A Minor version at or below "denied" may not launch.
                if (info.asm.GetName().Version.Minor <= deniedVersion)
                {
                    btnAppLauncher.Enabled = false;
                }
            }
            // The update button is clickable only when launching is allowed, even while it is
            // visible.
            btnVerUp.Enabled = btnAppLauncher.Enabled;

            this.Text = appinfo.appName;

            // Receives the result after the expiry adjustment, so an AppDisable licence past its
            // date shows the expired text.
            updateExpireTxt(licese);
        }

        private void Launcher_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Chooses lblExpire's text from expireType, the licence result and lastReason. It starts
        /// from the unregistered text, which remains when DlDisable fails with reason Invalid.
        /// </summary>
        private void updateExpireTxt(bool initResult)
        {
            string expireTxt = "ライセンス未登録";
            switch (appinfo.expireType)
            {
                case ExpireType.DlDisable:
                    if (!initResult)
                    {
                        if (auth.lastReason == LicenseReason.ExpireUse)
                        {
                            expireTxt = "試用版ライセンス";
                        }
                        else if (auth.lastReason != LicenseReason.Invalid)
                        {
                            // Any other failure reason shows the server's dlexpire when a reply
                            // exists, and an authentication-failed message otherwise.
                            if (auth.infoJson == null)
                            {
                                expireTxt = string.Format("ライセンス認証に失敗しました。");
                            }
                            else
                            {
                                string dlExpire = (string)auth.infoJson["dlexpire"];
                                expireTxt = string.Format("現在のライセンスは{0}まで有効です。", dlExpire);
                            }
                        }
                    }
                    else
                    {
                        // dlexpire is shown exactly as the server sent it, without parsing or
                        // reformatting.
                        string dlExpire = (string)auth.infoJson["dlexpire"];
                        expireTxt = string.Format("現在のライセンスは{0}まで有効です。", dlExpire);
                    }
                    break;
                case ExpireType.AppDisable:
                    if (!initResult)
                    {
                        if (auth.lastReason == LicenseReason.ExpireUse)
                        {
                            expireTxt = "試用版ライセンス";
                        }
                        else if (auth.infoJson == null)
                        {
                            expireTxt = string.Format("ライセンス認証に失敗しました。");
                        }
                        else
                        {
                            string dlExpire = (string)auth.infoJson["dlexpire"];
                            expireTxt = string.Format("ライセンスの使用期限が切れています。");
                        }
                    }
                    else
                    {
                        string dlExpire = (string)auth.infoJson["dlexpire"];
                        expireTxt = string.Format("現在のライセンスは{0}まで使用可能です。", dlExpire);
                    }
                    break;
            }
            lblExpire.Text = expireTxt;
        }

        /// <summary>
        /// Shows the licence dialog modally with the shared auth, then reruns initApp and repeats
        /// the constructor's licence-based enable rule, so a newly registered key takes effect
        /// without a restart.
        /// </summary>
        private void btnLicenseReg_Click(object sender, EventArgs e)
        {
            License licForm = new License();
            licForm.auth = auth;
            licForm.ShowDialog();
            licForm.Dispose();

            // 再判定
            bool licese = auth.initApp();
            if (!licese)
            {
                if (auth.lastReason == LicenseReason.ExpireUse)
                {
                    btnAppLauncher.Enabled = true;
                }
                else
                {
                    btnAppLauncher.Enabled = false;
                }
            }
            else
            {
                btnAppLauncher.Enabled = true;
            }
            btnVerUp.Enabled = btnAppLauncher.Enabled;

            updateExpireTxt(licese);
        }

        private void btnAppLauncher_Click(object sender, EventArgs e)
        {
            // Set before closing so the caller knows to start the application.
            launchAction = LauncherResult.AppExec;
            this.Close();
        }

        /// <summary>
        /// Opens appinfo.download in Internet Explorer and reports any start failure with its
        /// message and stack trace. The launcher closes either way, with launchAction left at
        /// Close.
        /// </summary>
        private void btnVerUp_Click(object sender, EventArgs e)
        {
            try
            {
                Process.Start("IExplore.exe", appinfo.download);
            }
            catch (Exception err)
            {
                MessageBox.Show(String.Format("Exception = {0}\r\n{1}", err.Message, err.StackTrace), appinfo.appName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            this.Close();
        }
        
        /// <summary>
        /// Fits the browser to the page element with id "content" and grows the form around it. For
        /// example, a 640x220 element gives wbTopMain 640x220 and a form of 674x363. Pages without
        /// that element keep the designer size.
        /// </summary>
        private void wbTopMain_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            HtmlElement content = wbTopMain.Document.GetElementById("content");

            if (content != null)
            {
                Rectangle rect = content.ClientRectangle;
                this.wbTopMain.Height = rect.Height;
                this.Height = rect.Height + 143;
                this.wbTopMain.Width = rect.Width;
                this.Width = rect.Width + 34;
                Console.WriteLine("DocumentCompleted ({0}, {1})", this.Width, this.Height);
            }
        }

        private void wbTopMain_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
        }
    }
}
