/*
 * Runs RecodePlayBoot.exe under Mono in a fresh temporary directory, with or without an
 * appconf.ini, and checks through started.txt whether it launched BootTarget.exe.
 */
using System.IO;
using Xunit;

namespace SYREVIK.Tests
{
    public class BootTests
    {
        static string Boot(string appconf)
        {
            string dir = Helpers.TempDir();
            if (appconf != null)
            {
                File.WriteAllText(Path.Combine(dir, "appconf.ini"), appconf);
            }
            var boot = Helpers.Mono(Path.Combine(Helpers.Output, "RecodePlayBoot.exe"), dir);
            // Boot must exit within 30 seconds with code 0; callers then look for the started file
            // themselves.
            Assert.True(boot.WaitForExit(30000));
            Assert.Equal(0, boot.ExitCode);
            return Path.Combine(dir, "started.txt");
        }

        [Fact]
        public void StartsTheModuleThatAppconfNames()
        {
            string target = Path.Combine(Helpers.Output, "BootTarget.exe");
            string started = Boot("[CurrentVersion]\r\nMODULE = " + target + "\r\n");
            Assert.True(Helpers.WaitFor(() => File.Exists(started)));
        }

        [Fact]
        public void StartsNothingWithoutTheKeyOrTheFile()
        {
            string target = Path.Combine(Helpers.Output, "BootTarget.exe");
            // The named section holds no MODULE key, and the module key sits in another section,
            // so neither run should start the target.
            string withoutKey = Boot("[currentversion]\r\nother=" + target + "\r\n[elsewhere]\r\nmodule=" + target + "\r\n");
            string withoutFile = Boot(null);
            // An absence cannot be polled for, so a fixed wait gives a wrongly launched target
            // time to write its file.
            System.Threading.Thread.Sleep(2000);
            Assert.False(File.Exists(withoutKey));
            Assert.False(File.Exists(withoutFile));
        }
    }
}
