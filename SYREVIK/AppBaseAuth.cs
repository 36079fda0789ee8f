/*
 * Holds an application's settings, runs a license-check launcher and talks to a web license
 * service over HTTP. appInfo builds the service and content URLs from its constructor arguments.
 * AppBaseAuth.BootLauncher creates an authCheck from that appInfo and shows the Launcher dialog.
 * authCheck keeps a per-machine GUID in an INI file under the common application data folder and
 * sends it with every request. It stores the most recent server reply in fields such as
 * lastReason, webkey and infoJson, which IsRegularLicense and GetWebkey later read.
 */
using SYREVIK;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using uiinfo.Properties;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net.Cache;
using utils;

namespace SYREVIK
{
    public class AppBaseAuth
    {
        public appInfo appinfo;
        public Assembly rcAsm;
        public Assembly thisAsm;
        public InifileIter guidIni;
        public authCheck auth;
        public String AppDir;
        /// <summary>
        /// Creates the authCheck before showing the Launcher, which receives it. ShowDialog blocks
        /// until the launcher closes. Only then is guidIni opened over auth.programIni, so the
        /// launcher's result decides what the caller does next.
        /// </summary>
        public LauncherResult BootLauncher(appInfo appinfo)
        {
            auth = new authCheck(appinfo);
            thisAsm = appinfo.asm;

            Launcher launcher = new Launcher(appinfo, auth);
            launcher.ShowDialog();
            guidIni = new InifileIter("mcstd", auth.programIni);
            return launcher.launchAction;
        }
        public void Construct(Type t) {
            rcAsm = Assembly.GetAssembly(t);

            // Appending "\..\" and taking FullName resolves to the parent of the executing
            // assembly's folder. For example, C:\App\bin\x.dll gives C:\App\bin\..\, FullName
            // gives C:\App\, and GetDirectoryName then strips the trailing separator, leaving
            // C:\App.
            FileInfo fi = new FileInfo(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\..\\");
            AppDir = System.IO.Path.GetDirectoryName(fi.FullName);
        }
        public void Destruct()
        {
        }

    }
    public class define
    {
        public const string DOMAIN = "brileto";
        public const string GUID_INI = "guid.ini";
    }

    public class appInfo
    {
        public string appName;
        public string pid;
        public string hostAddr;
        public string domain;
        public string guidIni;
        public string rconweb;
        public string apptop;
        public string kiyaku;
        public string website;
        public string download;
        public string verInfoJson;
        public System.Reflection.Assembly asm;
        public ExpireType expireType;
        public appInfo(string name, string pid, string hostAddr, string website, string dlhtml, string rcw, string domain, string guidIni, System.Reflection.Assembly asm, ExpireType expiretype)
        {
            this.appName = name;
            this.pid = pid;
            this.hostAddr = hostAddr;
            this.domain = domain;
            this.guidIni = guidIni;
            this.verInfoJson = rcw + "product.json";
            this.asm = asm;
            rconweb = rcw;
            apptop = rcw + "apptop.html";
            kiyaku = rcw + "kiyaku.html";
            this.website = website;
            this.expireType = expiretype;
        }
    }

    public enum LauncherResult
    { Close, AppExec };
    public enum ExpireType
    { DlDisable=0, AppDisable=1 };
    public class authCheck
    {
        public appInfo info;
        const String appname = "ackey";
        public System.Version appVersion;
        public Guid guid;
        public string programDir;
        public string programIni;
        string webkey = "";

        public JObject productJson;
        public JObject infoJson;
        public LicenseReason lastReason;

        string lastStateString;
        /// <summary>
        /// Starts at 60000, and each successful GetInfo reply replaces it with the server's
        /// "interval" value.
        /// </summary>
        public long REFRESHREQDATA_INTERVAL = 60000;
        public authCheck(appInfo info)
        {
            this.info = info;
            appVersion = info.asm.GetName().Version;
            // The GUID file sits at CommonApplicationData\domain\guidIni, so every user on the
            // machine shares one GUID for each domain.
            programDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\" + info.domain;
            programIni = programDir + "\\" + info.guidIni;
        }

        public Guid loadGuid() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(1024);

            // Reads key "guid" from section "ackey", defaulting to blank. A blank or whitespace
            // value means this is the first run, so the folder is created and a new GUID is
            // written. A non-blank value that is not a GUID makes the Guid constructor throw.
            Win32API.kernel32.GetPrivateProfileString(appname, "guid", "", sb, (System.UInt32)sb.Capacity, programIni);
            if (String.IsNullOrWhiteSpace(sb.ToString())) {
                Directory.CreateDirectory(programDir);
                guid = System.Guid.NewGuid();
                Win32API.kernel32.WritePrivateProfileString(appname, "guid", guid.ToString(), programIni);
            } else {
                guid = new System.Guid(sb.ToString());
            }
            return guid;
        }

        public bool initApp()
        {
            loadGuid();
            bool ret = false;
            // Makes at most three attempts. The loop stops on success, or on any failure whose
            // lastReason is not ServerError. Each ServerError failure shows the error box,
            // including the third one, which then ends the loop with false.
            for (int i = 0; i < 3; i++)
            {
                if ((ret = GetInfo()) == true) { break; }
                if (lastReason != LicenseReason.ServerError) { break; }
                MessageBox.Show("ライセンス認証に失敗しました。リトライします。", "RECODE PLAY", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return ret;
        }

        public string GetWebkey()
        {
            return webkey;
        }
        public string GetGuid()
        {
            return guid.ToString();
        }

        /// <summary>
        /// Adds a "unq" parameter built from the current minutes, seconds and milliseconds. At
        /// 12:45.123 this gives 1245123. It is joined with "&amp;" when the url already holds "?"
        /// past its first character, and with "?" otherwise. The result is requested under
        /// info.hostAddr.
        /// </summary>
        public string GetApiRequest(string url) {
            string unq;
            if (url.IndexOf("?") > 0) {
                unq = "&unq=" + System.DateTime.Now.ToString("mmssfff");
            } else {
                unq = "?unq=" + System.DateTime.Now.ToString("mmssfff");
            }
            return Misc.GetRequest(info.hostAddr + url + unq, 10000);
        }

        public bool IsRegularLicense()
        {
            // Returns true only when lastReason is Right. Every other reason, including
            // ServerError, falls through to false.
            bool ret = false;

            switch (lastReason)
            {
                case LicenseReason.Right: ret = true; break;
                case LicenseReason.Invalid: break;
                case LicenseReason.OverRegister: break;
                case LicenseReason.ExpireUse: break;
            }
            return ret;
        }

        /// <summary>
        /// 認証質問を行い、返答を変数に格納します。
        /// </summary>
        public bool GetInfo()
        {
            string lc;
            lc = "getinfo.php?guid=" + GetGuid() + "&pid=" + info.pid + "&cv=" + appVersion.Minor;
            var json = GetApiRequest(lc);

            // A blank reply counts as a server failure, and initApp uses this reason to decide
            // whether to retry. The fields below are only updated once a reply has been parsed.
            if (String.IsNullOrWhiteSpace(json))
            {
                lastReason = LicenseReason.ServerError;
                return false;
            }
            var j = JObject.Parse(json);
            infoJson = j;
            webkey = (string)j["result"];
            bool retActive = (bool)j["allow"];
            // The server's integer "reason" is cast straight to LicenseReason.
            LicenseReason retReason = (LicenseReason)(int)j["reason"];
            REFRESHREQDATA_INTERVAL = (int)j["interval"];
            lastReason = retReason;

            switch (retReason)
            {
                // ExpireUse forces a false result even when the server sent allow=true. For every
                // other reason the result is the server's "allow" value.
                case LicenseReason.ExpireUse:
                    retActive = false;
                    break;
                case LicenseReason.Right:
                    break;
                case LicenseReason.Invalid:
                    break;
                case LicenseReason.OverRegister:
                    break;
                case LicenseReason.ReqVersionUp:
                    break;
            }
            return retActive;
        }

        public void GetVersionInfo()
        {
            // productJson keeps its previous value when the reply is blank.
            var json = Misc.GetRequest(info.verInfoJson, 10000);

            if (!String.IsNullOrWhiteSpace(json))
            {
                var j = JObject.Parse(json);
                productJson = j;
            }
        }

        public RegisterResult RegisterLicense(string license)
        {
            RegisterResult ret = new RegisterResult();
            string lc = "register.php?guid=" + GetGuid() + "&licence=" + license + "&pid=" + info.pid;
            var json = GetApiRequest(lc);

            // On a blank reply the caller gets a RegisterResult that has not been filled from the
            // server.
            if (!String.IsNullOrWhiteSpace(json))
            {
                var j = JObject.Parse(json);
                ret.result = (int)j["result"];
                ret.reason = (int)j["reason"];
            }
            // Waits one second before returning, whatever the reply was.
            Thread.Sleep(1000);
            return ret;
        }


        public string UpdateState(object obj)
        {
            var oj = JObject.FromObject(obj);
            var jantt = oj.ToString(Formatting.None);

            // UrlEncode turns spaces into "+", and those are rewritten as %20. A literal "+" has
            // already been encoded as %2B, so it is not affected.
            var enctt = System.Web.HttpUtility.UrlEncode(jantt).Replace("+", "%20");
            var lc = string.Format("putstate.php?guid={0}&putdata={1}", GetGuid(), enctt);

            // A request identical to the stored one returns "" without being sent. lastStateString
            // is only set in the branch below, when a reply was blank.
            if (String.Equals(lastStateString, lc)) {
                return "";
            }
            var json = GetApiRequest(lc);
            if (String.IsNullOrWhiteSpace(json))
            {
                lastStateString = lc;
            }

            return json;
        }
        public string UpdateState(List<KeyValuePair<string,string>> obj)
        {
            //keyTypeはstringだけでしか行えない、簡易stateアップデート
            StringBuilder sb = new StringBuilder();
            // Builds a flat JSON object by hand. For example, [("a","1"),("b","x")] gives
            // {"a":"1","b":"x"}, and an empty list gives {}. Duplicate keys are written as many
            // times as they appear.
            sb.Append("{");
            string split = "";
            for (int i = 0; i < obj.Count; i++)
            {
                // Keys and values are written as escaped JSON strings.
                sb.Append(string.Format("{0}{1}:{2}", split, JsonConvert.ToString(obj[i].Key), JsonConvert.ToString(obj[i].Value)));
                split = ",";
            }
            sb.Append("}");
            var jantt = sb.ToString();
            var enctt = System.Web.HttpUtility.UrlEncode(jantt).Replace("+", "%20");
            var lc = string.Format("putstate.php?guid={0}&putdata={1}", GetGuid(), enctt);

            if (String.Equals(lastStateString, lc))
            {
                return "";
            }

            var json = GetApiRequest(lc);
            if (String.IsNullOrWhiteSpace(json))
            {
                lastStateString = lc;
            }
            return json;

        }
        /// <summary>
        /// Builds the same putstate.php query and dedupe check as UpdateState. It then sends it
        /// through Misc.PostRequest at hostAddr + lc, without the unq parameter that GetApiRequest
        /// adds.
        /// </summary>
        public string UpdateStatePost(List<KeyValuePair<string, string>> obj)
        {
            //keyTypeはstringだけでしか行えない、簡易stateアップデート
            StringBuilder sb = new StringBuilder();
            sb.Append("{");
            string split = "";
            for (int i = 0; i < obj.Count; i++)
            {
                sb.Append(string.Format("{0}{1}:{2}", split, JsonConvert.ToString(obj[i].Key), JsonConvert.ToString(obj[i].Value)));
                split = ",";
            }
            sb.Append("}");
            var jantt = sb.ToString();
            var enctt = System.Web.HttpUtility.UrlEncode(jantt).Replace("+", "%20");
            var lc = string.Format("putstate.php?guid={0}&putdata={1}", GetGuid(), enctt);

            if (String.Equals(lastStateString, lc))
            {
                return "";
            }

            var json = Misc.PostRequest(info.hostAddr + lc);
            if (String.IsNullOrWhiteSpace(json))
            {
                lastStateString = lc;
            }
            return json;

        }
    }
    /// <summary>
    /// Each value carries a LabeledEnum attribute holding the message text for that outcome.
    /// </summary>
    public enum ErrorReason
    {
        [LabeledEnum("OK")]
        LicenseAllow = 200,
        [LabeledEnum("OK")]
        TrialAllow = 201,
        [LabeledEnum("ライセンス認証エラー(401)")]
        LicenseError = 400,
        [LabeledEnum("ツールの使用期限が切れています\nライセンスを登録頂くか、最新バージョンをお試しください。(402)")]
        DeniedExpire = 401,
        [LabeledEnum("ツールが古いようです。新しいバージョンをご使用ください。(405)")]
        VersionExpire = 402,
        [LabeledEnum("ファイルバージョンエラー(406)")]
        BinaryExpire = 403,
        [LabeledEnum("サーバーに接続できませんでした(403)")]
        ServerError = 404
    };



}
