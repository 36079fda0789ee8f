using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace SYREVIK
{
    public static class Program
    {
        public const string APPNAME = "RECODE PLAY";

        /// <summary>
        /// The product id, the web API's and the pages' addresses and the expiry type come from the
        /// [start] section of the settings file.
        /// </summary>
        public static appInfo LoadAppInfo(string settings)
        {
            Func<string, string> read = key => {
                StringBuilder sb = new StringBuilder(1024);
                Win32API.kernel32.GetPrivateProfileString("start", key, "", sb, (uint)sb.Capacity, settings);
                return sb.ToString();
            };
            ExpireType expire = (ExpireType)Enum.Parse(typeof(ExpireType), read("expire"));
            return new appInfo(APPNAME, read("pid"), read("host"), read("website"), read("download"), read("rcw"),
                define.DOMAIN, define.GUID_INI, Assembly.GetExecutingAssembly(), expire);
        }

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            AppBaseAuth app = new AppBaseAuth();
            app.Construct(typeof(Program));
            string settings = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "start.ini");
            // On LauncherResult.AppExec there is nothing further in these sources to open.
            app.BootLauncher(LoadAppInfo(settings));
            app.Destruct();
        }
    }
}
