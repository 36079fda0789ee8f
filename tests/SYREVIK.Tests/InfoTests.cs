/*
 * Checks InfoTest's two text reports against the Linux host. gather must give its "name:value"
 * lines in a fixed order, with one core/logical-processor pair per physical CPU package counted
 * from /proc/cpuinfo, and values that agree with /proc and Environment. enumFileInfo must list a
 * folder's files newest first, each with its time and a hex digest. Both reports separate lines
 * with "\r\n".
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using utils;
using Xunit;

namespace SYREVIK.Tests
{
    public class InfoTests
    {
        [Fact]
        public void GatherReportsEveryLineInOrder()
        {
            string[] lines = new InfoTest().gather().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            // Each name is the text before the first colon, so a value that itself holds colons
            // leaves the name intact.
            string[] names = lines.Select(l => l.Substring(0, l.IndexOf(':'))).ToArray();
            // Distinct "physical id" lines count the CPU packages; Math.Max keeps one expected
            // pair when cpuinfo lists none.
            int packages = File.ReadAllLines("/proc/cpuinfo").Where(l => l.StartsWith("physical id")).Distinct().Count();
            var expected = new[] { "DpiX", "DpiY", "MonitorCount", "MonitorsSameDisplayFormat", "PrimaryMonitorMaximizedWindowSize",
                "PrimaryMonitorSize", "Secure", "VirtualScreen", "WorkingArea" }
                .Concat(Enumerable.Repeat(new[] { "NumberOfCores", "NumberOfLogicalProcessors" }, Math.Max(1, packages)).SelectMany(p => p))
                .Concat(new[] { "合計物理メモリ", "利用可能物理メモリ", "OperatingSystem Manufacturer", "OperatingSystem Caption",
                    "OperatingSystem Version", "Computer Manufacturer", "Computer Model", "ProcessorName" });
            Assert.Equal(expected, names);

            // Takes the first line starting with "name:" and returns what follows the colon, so
            // "DpiX:96" gives "96".
            Func<string, string> value = name => lines.First(l => l.StartsWith(name + ":")).Substring(name.Length + 1);
            Assert.InRange(int.Parse(value("DpiX")), 1, 1000);
            Assert.InRange(int.Parse(value("DpiY")), 1, 1000);
            // Logical processors summed over every package line must equal the runtime's processor
            // count.
            Assert.Equal(Environment.ProcessorCount, lines.Where(l => l.StartsWith("NumberOfLogicalProcessors:")).Sum(l => int.Parse(l.Split(':')[1])));
            double totalKb = double.Parse(Regex.Match(File.ReadAllText("/proc/meminfo"), @"MemTotal:\s+(\d+)").Groups[1].Value);
            // MemTotal is in kB, and dividing by 1,000,000 gives decimal GB formatted by the
            // default double ToString; for example 16384000 kB must appear as "16.384[GB]".
            Assert.Equal(totalKb / 1000000 + "[GB]", value("合計物理メモリ"));
            Assert.Equal(File.ReadAllText("/proc/sys/kernel/osrelease").Trim(), value("OperatingSystem Version"));
            Assert.NotEmpty(value("OperatingSystem Caption"));
            Assert.Equal("", value("ProcessorName"));
        }

        [Fact]
        public void EnumFileInfoListsNewestFirstWithSha1()
        {
            string dir = Helpers.TempDir();
            File.WriteAllText(Path.Combine(dir, "old.txt"), "abc");
            File.WriteAllText(Path.Combine(dir, "new.txt"), "");
            // Setting both last-write times fixes the expected order and times no matter when the
            // files were written.
            File.SetLastWriteTime(Path.Combine(dir, "old.txt"), new DateTime(2020, 1, 2, 3, 4, 5));
            File.SetLastWriteTime(Path.Combine(dir, "new.txt"), new DateTime(2021, 6, 7, 8, 9, 10));

            string report = new InfoTest().enumFileInfo(dir);

            // Times are formatted by DateTime.ToString under the current culture, so the expected
            // text is built the same way; each line is name, [time], [hex digest of the content].
            Assert.Equal(
                "new.txt[" + new DateTime(2021, 6, 7, 8, 9, 10) + "][da39a3ee5e6b4b0d3255bfef95601890afd80709]\r\n" +
                "old.txt[" + new DateTime(2020, 1, 2, 3, 4, 5) + "][a9993e364706816aba3e25717850c26c9cd0d89d]\r\n",
                report);
        }
    }
}
