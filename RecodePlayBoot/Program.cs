/*
 * Reads a program path from the module entry of appconf.ini's currentversion section and, if that
 * file exists, starts it without waiting for it.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace RecodePlay_Boot
{
    class Program
    {
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString")]
        public static extern uint GetPrivateProfileString(
            string lpApplicationName,
            string lpEntryName,
            string lpDefault,
            System.Text.StringBuilder lpReturnedString,
            uint nSize,
            string lpFileName);

        static void Main(string[] args)
        {
            // Resolved against the current working directory, not the executable's folder.
            var path = Path.GetFullPath("appconf.ini");
            var sb = new StringBuilder(1024);
            // A missing entry yields the empty default, which File.Exists rejects, so nothing
            // starts.
            GetPrivateProfileString("currentversion", "module", "", sb, (uint)sb.Capacity, path);
            var newpath = sb.ToString();
            if (File.Exists(newpath))
            {
                var start = new System.Diagnostics.ProcessStartInfo();
                start.FileName = newpath;
                // Without the shell, the path must name an executable.
                start.UseShellExecute = false;
                System.Diagnostics.Process.Start(start);
            }
        }
    }
}
