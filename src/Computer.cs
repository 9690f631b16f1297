/*
 * Gathers machine and user details, mostly through WMI class queries. Most hardware lookups read a
 * property from every instance and keep the last one seen, while the network lookups stop at the
 * first adapter with IP enabled. Most methods return the literal "unknow" on any exception.
 * GetTotalPhysicalMemory and GetDomain let exceptions reach the caller.
 */
using System;
using System.Management;
using System.Security.Principal;

namespace ClientConfig
{
    public static class Computer
    {
        /// <summary>
        /// 获取CPUID
        /// </summary>
        public static string GetCpuID()
        {
            try
            {
                string strCpuID = "";
                ManagementClass mcCpu = new ManagementClass("Win32_Processor");
                ManagementObjectCollection mocCpu = mcCpu.GetInstances();

                // With several processors the loop keeps the last ProcessorId. No instances give
                // an empty string, and a null ProcessorId throws and returns "unknow".
                foreach (ManagementObject m in mocCpu)
                {
                    strCpuID = m.Properties["ProcessorId"].Value.ToString();
                }
                mocCpu = null;
                mcCpu = null;
                return strCpuID;
            }
            catch
            {
                return "unknow";
            }
        }

        /// <summary>
        /// 获取Mac地址
        /// </summary>
        public static string GetMacAddress()
        {
            try
            {
                string mac = "";
                ManagementClass mc;
                mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc = mc.GetInstances();

                foreach (ManagementObject mo in moc)
                {
                    // Only the first adapter whose IPEnabled is true is used. If no adapter
                    // qualifies, the result is an empty string.
                    if ((bool)mo["IPEnabled"])
                    {
                        mac = mo["MacAddress"].ToString();
                        break;
                    }
                }
                moc = null;
                mc = null;
                return mac;
            }
            catch
            {
                return "unknow";
            }
        }

        /// <summary>
        /// 获取硬盘ID
        /// </summary>
        /// <returns></returns>
        public static string GetDiskID()
        {
            try
            {
                string HDid = "";
                ManagementClass mc = new ManagementClass("Win32_DiskDrive");
                ManagementObjectCollection moc = mc.GetInstances();

                foreach (ManagementObject mo in moc)
                {
                    // The result is the Model text of the last drive enumerated. A null Model
                    // gives null rather than "".
                    HDid = (string)mo.Properties["Model"].Value;
                }
                moc = null;
                mc = null;
                return HDid;
            }
            catch
            {
                return "unknow";
            }
        }
        /// <summary>
        /// 获取IP地址
        /// </summary>
        /// <returns></returns>
        public static string GetIPAddress()
        {
            try
            {
                string st = "";
                ManagementClass mc;
                mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc = mc.GetInstances();

                foreach (ManagementObject mo in moc)
                {
                    if ((bool)mo["IPEnabled"])
                    {
                        Array ar;
                        // IpAddress is an array, and element 0 of the first IP-enabled adapter is
                        // returned. A null or empty array throws into the catch.
                        ar = (Array)(mo.Properties["IpAddress"].Value);
                        st = ar.GetValue(0).ToString();
                        break;
                    }
                }
                moc = null;
                mc = null;
                return st;
            }
            catch
            {
                return "unknow";
            }
        }

        /// <summary>
        /// 操作系统的登录用户名
        /// </summary>
        /// <returns></returns>
        public static string GetUserName()
        {
            try
            {
                return Environment.UserName;
            }
            catch
            {
                return "unknow";
            }
        }

        /// <summary>
        /// PC类型
        /// </summary>
        /// <returns></returns>
        public static string GetSystemType()
        {
            try
            {
                string st = "";
                ManagementClass mc = new ManagementClass("Win32_ComputerSystem");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    // If WMI reports several instances, the SystemType of the last one is
                    // returned.
                    st = mo["SystemType"].ToString();

                }
                moc = null;
                mc = null;
                return st;
            }
            catch
            {
                return "unknow";
            }
        }
        /// <summary>
        /// 物理内存
        /// </summary>
        /// <returns></returns>
        public static string GetTotalPhysicalMemory()
        {
            // This method has no try/catch, so a WMI failure propagates. The value is the memory
            // size in bytes, as text.
            string st = "";
            ManagementClass mc = new ManagementClass("Win32_ComputerSystem");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                st = mo["TotalPhysicalMemory"].ToString();
            }
            moc = null;
            mc = null;
            return st;
        }

        /// <summary>
        /// 机器名
        /// </summary>
        /// <returns></returns>
        public static string GetComputerName()
        {
            try
            {
                return System.Environment.MachineName;
            }
            catch
            {
                return "unknow";
            }
        }

        /// <summary>
        /// 所在域名
        /// </summary>
        /// <returns></returns>
        public static string GetDomain()
        {
                // The returned name comes from Environment.UserDomainName. An exception from
                // WindowsIdentity.GetCurrent is not caught.
                WindowsIdentity current = WindowsIdentity.GetCurrent();
                current.Dispose();
                return System.Environment.UserDomainName;
            
        }
   
    }
}
