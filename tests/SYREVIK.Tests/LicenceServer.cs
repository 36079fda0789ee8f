/*
 * Starts licence_server.py under python3 as a child process, reads its listening address from the
 * first line of its output and keeps it as Host. Received reads the server's request log back as
 * JSON, so tests can check what the app sent. AppInfo writes a settings file that points every URL
 * at Host and loads it through Program.LoadAppInfo. Dispose kills the process. ClosingMessageBoxes
 * lets code that opens modal message boxes run to the end inside a test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace SYREVIK.Tests
{
    /// <summary>The licence-server stand-in (stubs/licence_server.py) on a free port of 127.0.0.1.</summary>
    sealed class LicenceServer : IDisposable
    {
        readonly Process process;
        public readonly string Host;

        public LicenceServer()
        {
            // "--port 0" is handed to the script so that each instance can listen on its own free
            // port.
            process = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(Helpers.Output, "licence_server.py") + "\" --port 0") {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            string line = process.StandardOutput.ReadLine();
            Host = "http://" + line.Substring(line.LastIndexOf(' ') + 1) + "/";
        }

        /// <summary>Every request the server received, in order.</summary>
        public JArray Received(string name)
        {
            // Fetches received.json from the server, passing 10000 to GetRequest, and keeps only
            // the entries whose "name" equals name, in the order the server lists them.
            return new JArray(JArray.Parse(Misc.GetRequest(Host + "received.json", 10000)).Where(r => (string)r["name"] == name));
        }

        /// <summary>The start's appInfo, read from a settings file that points at this server.</summary>
        public appInfo AppInfo(ExpireType expire = ExpireType.DlDisable)
        {
            string settings = Path.Combine(Helpers.TempDir(), "start.ini");
            // Every URL in the file is built from Host, so the app talks only to this server;
            // expire is written by its enum name.
            File.WriteAllText(settings, string.Format("[start]\r\npid=7\r\nhost={0}\r\nwebsite={0}\r\ndownload={0}dl.html\r\nrcw={0}rc/\r\nexpire={1}\r\n", Host, expire));
            return Program.LoadAppInfo(settings);
        }

        public void Dispose()
        {
            // Waiting after Kill makes sure the process is gone before the next test starts its
            // own server.
            process.Kill();
            process.WaitForExit();
        }

        /// <summary>Runs action while a timer closes each message box it opens; returns their texts.</summary>
        public static string[] ClosingMessageBoxes(Action action)
        {
            var texts = new System.Collections.Generic.List<string>();
            // A WinForms timer ticks through the message loop, so while action is blocked inside a
            // modal box, that box's own loop runs the ticks that close it.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) => {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
                {
                    // Message boxes are found by the runtime type name "MessageBoxForm", and their
                    // text is read from the private field msgbox_text; each entry is
                    // "caption:text".
                    texts.Add(box.Text + ":" + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.Close();
                }
            };
            timer.Start();
            action();
            timer.Stop();
            return texts.ToArray();
        }
    }
}
