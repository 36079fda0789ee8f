/*
 * Shared helpers for the tests. They make a temporary folder per call, pump WinForms events under
 * Mono and show a bitmap in a borderless window. They also build a colour pattern worked out from
 * pixel positions, start an assembly under mono and poll a condition until it holds or time runs
 * out. ShowBitmap pumps events itself, so the window has had a chance to paint before a test reads
 * the screen. PatternAt and Pattern give the same colour for the same (x, y), so a test can
 * compare a captured pixel with the colour it expects there.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// WinForms under Mono runs on one X connection: the tests take their turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SYREVIK.Tests
{
    static class Helpers
    {
        public static string Output
        {
            // The folder holding the test assembly; files placed beside it, such as
            // licence_server.py used by LicenceServer, are found through this path.
            get { return Path.GetDirectoryName(typeof(Helpers).Assembly.Location); }
        }

        public static string TempDir()
        {
            // The GUID in "N" form is 32 hex digits with no dashes, which keeps each folder name
            // unique; nothing here deletes the folder afterwards.
            string dir = Path.Combine(Path.GetTempPath(), "syrevik-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Lets Mono's WinForms map and paint what was shown.</summary>
        public static void Pump(int rounds = 15)
        {
            for (int i = 0; i < rounds; i++)
            {
                Application.DoEvents();
                // The sleep gives the X connection time between rounds, so the default 15 rounds
                // wait at least about 300 ms plus event handling.
                Thread.Sleep(20);
            }
        }

        /// <summary>A borderless window at (x, y) whose client area shows the bitmap.</summary>
        public static Form ShowBitmap(Bitmap bitmap, int x = 40, int y = 50)
        {
            Form form = new Form {
                FormBorderStyle = FormBorderStyle.None,
                StartPosition = FormStartPosition.Manual,
                Location = new Point(x, y),
                ClientSize = bitmap.Size,
                BackgroundImage = bitmap,
                BackgroundImageLayout = ImageLayout.None,
            };
            form.Show();
            Pump();
            return form;
        }

        /// <summary>Every pixel a colour of its own, worked out from x and y.</summary>
        public static Color PatternAt(int x, int y)
        {
            // Each channel wraps at 256 so any coordinate gives a valid byte; for example (40, 30)
            // gives R 280 % 256 = 24, G 150 and B 450 % 256 = 194.
            return Color.FromArgb((x * 7) % 256, (y * 5) % 256, (x * 3 + y * 11) % 256);
        }

        public static Bitmap Pattern(int width, int height)
        {
            Bitmap bmp = new Bitmap(width, height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    bmp.SetPixel(x, y, PatternAt(x, y));
            return bmp;
        }

        public static Process Mono(string exe, string workingDirectory, string args = "")
        {
            // Quoting exe keeps a path with spaces as one argument, while args is appended as it
            // stands and must carry its own quoting.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + args) {
                WorkingDirectory = workingDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // Standard output is redirected, so the caller must read it, or the child can block
            // once the pipe buffer fills.
            return Process.Start(start);
        }

        public static bool WaitFor(Func<bool> condition, int ms = 15000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!condition())
            {
                // The condition is tested before the clock, so a condition that is already true
                // returns true at once; false is returned only after a check fails with more than
                // ms elapsed.
                if (sw.ElapsedMilliseconds > ms) return false;
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
