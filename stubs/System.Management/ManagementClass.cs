// Stand-in for Windows' WMI service (System.Management), which Mono does not implement.
// Only what utils.InfoTest calls is here: ManagementClass(name), GetInstances(), the
// ManagementObject enumeration, GetPropertyValue(name) and the indexer. The instances carry
// this machine's real figures, read from /proc, /etc/os-release and /sys/class/dmi/id.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementBaseObject
    {
        readonly Dictionary<string, object> properties;

        internal ManagementBaseObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        // As in WMI, a property the class does not have throws "Not found".
        public object GetPropertyValue(string propertyName)
        {
            object value;
            if (!properties.TryGetValue(propertyName, out value))
            {
                throw new ManagementException("Not found");
            }
            return value;
        }

        public object this[string propertyName]
        {
            get { return GetPropertyValue(propertyName); }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(Dictionary<string, object> properties) : base(properties) { }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        readonly Func<List<ManagementObject>> query;

        internal ManagementObjectCollection(Func<List<ManagementObject>> query)
        {
            this.query = query;
        }

        // Like WMI, the query runs when the collection is enumerated.
        public IEnumerator GetEnumerator()
        {
            return query().GetEnumerator();
        }

        /// <summary>
        /// Empty in this stub, unlike the real collection, whose Dispose releases its underlying
        /// WMI objects.
        /// </summary>
        public void Dispose() { }
    }

    public class ManagementClass
    {
        readonly string className;

        public ManagementClass(string path)
        {
            className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(Query);
        }

        List<ManagementObject> Query()
        {
            switch (className)
            {
                case "Win32_Processor": return Processors();
                case "Win32_OperatingSystem": return new List<ManagementObject> { OperatingSystem() };
                case "Win32_ComputerSystem": return new List<ManagementObject> { ComputerSystem() };
            }
            throw new ManagementException("Invalid class");
        }

        // One instance per processor package ("physical id"), as WMI lists sockets.
        static List<ManagementObject> Processors()
        {
            var packages = new List<Dictionary<string, string>>();
            var current = new Dictionary<string, string>();
            foreach (var line in File.ReadAllLines("/proc/cpuinfo").Concat(new[] { "" }))
            {
                int colon = line.IndexOf(':');
                if (colon < 0)
                {
                    if (current.Count > 0) packages.Add(current);
                    current = new Dictionary<string, string>();
                    continue;
                }
                current[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            return packages.GroupBy(p => p.ContainsKey("physical id") ? p["physical id"] : "0").Select(g =>
            {
                var first = g.First();
                uint logical = (uint)g.Count();
                uint cores = first.ContainsKey("cpu cores") ? uint.Parse(first["cpu cores"]) : logical;
                // Only these two properties exist here, so reading another Win32_Processor
                // property such as Name throws Not found, while WMI returns it.
                return new ManagementObject(new Dictionary<string, object> {
                    { "NumberOfCores", cores },
                    { "NumberOfLogicalProcessors", logical },
                });
            }).ToList();
        }

        static ManagementObject OperatingSystem()
        {
            var mem = File.ReadAllLines("/proc/meminfo").Select(l => l.Split(':'))
                .ToDictionary(p => p[0].Trim(), p => ulong.Parse(p[1].Trim().Split(' ')[0]));
            var os = File.Exists("/etc/os-release")
                ? File.ReadAllLines("/etc/os-release").Where(l => l.Contains('=')).ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1).Trim('"'))
                : new Dictionary<string, string>();
            string kernel = File.ReadAllText("/proc/sys/kernel/ostype").Trim();
            return new ManagementObject(new Dictionary<string, object> {
                { "TotalVisibleMemorySize", mem["MemTotal"] },
                { "FreePhysicalMemory", mem.ContainsKey("MemAvailable") ? mem["MemAvailable"] : mem["MemFree"] },
                { "Manufacturer", os.ContainsKey("NAME") ? os["NAME"] : kernel },
                { "Caption", os.ContainsKey("PRETTY_NAME") ? os["PRETTY_NAME"] : kernel },
                { "Version", File.ReadAllText("/proc/sys/kernel/osrelease").Trim() },
            });
        }

        static ManagementObject ComputerSystem()
        {
            Func<string, string> dmi = name =>
            {
                string path = "/sys/class/dmi/id/" + name;
                return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
            };
            return new ManagementObject(new Dictionary<string, object> {
                { "Manufacturer", dmi("sys_vendor") },
                { "Model", dmi("product_name") },
            });
        }
    }
}
