// Stand-in for WMI (System.Management), which exists only on Windows.
// It holds just the members that Computer.cs calls, and answers the four
// classes Computer asks for from this machine: /proc, /sys and the
// framework's NetworkInterface.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace System.Management
{
    public class ManagementClass
    {
        private readonly string className;

        public ManagementClass(string path)
        {
            className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            ManagementObjectCollection instances = new ManagementObjectCollection();
            switch (className)
            {
                case "Win32_Processor":
                    instances.Add(Processor());
                    break;
                case "Win32_NetworkAdapterConfiguration":
                    instances.AddRange(NetworkInterface.GetAllNetworkInterfaces().Select(NetworkAdapter));
                    break;
                case "Win32_DiskDrive":
                    instances.AddRange(Directory.GetDirectories("/sys/block").Select(Path.GetFileName)
                        .Where(name => !name.StartsWith("loop") && !name.StartsWith("ram") && !name.StartsWith("zram"))
                        .Select(DiskDrive));
                    break;
                case "Win32_ComputerSystem":
                    instances.Add(ComputerSystem());
                    break;
                default:
                    throw new NotSupportedException("Invalid class " + className);
            }
            return instances;
        }

        /// <summary>
        /// The first processor of /proc/cpuinfo: vendor, family, model, stepping on x86; implementer, part, revision on Arm
        /// </summary>
        private static ManagementObject Processor()
        {
            string[] keys = { "vendor_id", "cpu family", "model", "stepping", "CPU implementer", "CPU part", "CPU revision" };
            Dictionary<string, string> first = new Dictionary<string, string>();
            foreach (string line in File.ReadLines("/proc/cpuinfo").TakeWhile(line => line.Trim() != ""))
            {
                string[] pair = line.Split(new[] { ':' }, 2);
                if (pair.Length == 2)
                {
                    first[pair[0].Trim()] = pair[1].Trim();
                }
            }
            string id = string.Join("-", keys.Where(first.ContainsKey).Select(key => first[key]));
            // WMI gives ProcessorId as a hex string from the CPUID instruction, but this stub
            // joins the first processor's /proc/cpuinfo fields with hyphens, so the two never
            // match.
            return new ManagementObject { { "ProcessorId", id } };
        }

        private static ManagementObject NetworkAdapter(NetworkInterface adapter)
        {
            UnicastIPAddressInformationCollection unicasts = adapter.GetIPProperties().UnicastAddresses;
            string[] addresses = unicasts.OrderBy(unicast => unicast.Address.AddressFamily != AddressFamily.InterNetwork)
                .Select(unicast => unicast.Address.ToString()).ToArray();
            bool ipv4 = unicasts.Any(unicast => unicast.Address.AddressFamily == AddressFamily.InterNetwork);
            return new ManagementObject
            {
                { "IPEnabled", adapter.OperationalStatus == OperationalStatus.Up && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback && ipv4 },
                { "MACAddress", string.Join(":", adapter.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2"))) },
                { "IPAddress", addresses }
            };
        }

        private static ManagementObject DiskDrive(string name)
        {
            string model = "/sys/block/" + name + "/device/model";
            return new ManagementObject { { "Model", File.Exists(model) ? File.ReadAllText(model).Trim() : name } };
        }

        private static ManagementObject ComputerSystem()
        {
            Architecture arch = RuntimeInformation.ProcessArchitecture;
            string kb = File.ReadLines("/proc/meminfo").First(line => line.StartsWith("MemTotal:"))
                .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1];
            return new ManagementObject
            {
                { "SystemType", (arch == Architecture.X64 ? "x64" : arch.ToString().ToUpperInvariant()) + "-based PC" },
                { "TotalPhysicalMemory", ulong.Parse(kb) * 1024 }
            };
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>
    {
    }

    /// <summary>
    /// One instance: its properties by name, case-insensitive as in WMI
    /// </summary>
    public class ManagementObject : Dictionary<string, object>
    {
        public ManagementObject() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>
        /// This stub has only a getter, and an unknown name throws KeyNotFoundException; WMI's
        /// indexer can also set a property and reports an unknown name with a ManagementException.
        /// </summary>
        public new object this[string propertyName]
        {
            get { return base[propertyName]; }
        }

        public PropertyDataCollection Properties
        {
            get { return new PropertyDataCollection(this); }
        }
    }

    public class PropertyDataCollection
    {
        private readonly Dictionary<string, object> values;

        internal PropertyDataCollection(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public PropertyData this[string propertyName]
        {
            get { return new PropertyData(values[propertyName]); }
        }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }
}
