/*
 * Reads operating system, memory, disk and CPU figures through WMI, from either the local machine
 * or a remote one, and checks whether a TCP port is in use locally. Each public query method looks
 * up an OptionConfig for the given DetectorClass. Its IsLocalHost flag chooses between a local
 * query and a remote one built from MachineName, UserName and Password. The single-value helpers
 * return one instance's property as a string, and the list helpers turn each returned WMI object
 * into a Hashtable keyed by property name. No state is kept between calls, and every remote query
 * opens its own connection to root\CIMV2.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Management;

namespace K3CloudAssistant.Common
{
    public class PerfService
    {
        /// <summary>
        /// Joins Caption and CSDVersion with no separator, so a service pack string follows the
        /// caption directly. The remote path also appends a trailing space. An empty string from
        /// either helper simply drops out of the result.
        /// </summary>
        public static string GetOSVersion(DetectorClass dc)
        {
            string strOSVersion = "";
            OptionConfig oc = ConfigInfo.GetOptionConfig(dc);
            if (oc.IsLocalHost)
            {
                strOSVersion = getLocalAttr("Win32_OperatingSystem", "Caption") + getLocalAttr("Win32_OperatingSystem", "CSDVersion");
            }
            else
            {
                strOSVersion = getRemoteAttr("Win32_OperatingSystem", "Caption", oc) + getRemoteAttr("Win32_OperatingSystem", "CSDVersion", oc) + " ";
            }

            return strOSVersion;
        }


        /// <summary>
        /// Returns the CSName property of Win32_OperatingSystem as text, or an empty string when
        /// there is no instance or the property is null.
        /// </summary>
        public static string GetOSName(DetectorClass dc)
        {
            string strOSName = "";
            OptionConfig oc = ConfigInfo.GetOptionConfig(dc);
            if (oc.IsLocalHost)
            {
                strOSName = getLocalAttr("Win32_OperatingSystem", "CSName");
            }
            else
            {
                strOSName = getRemoteAttr("Win32_OperatingSystem", "CSName", oc);
            }
            return strOSName;
        }


        public static int GetOSVirtualMemory(DetectorClass dc)
        {
            string strMemoryMB = "";
            OptionConfig oc = ConfigInfo.GetOptionConfig(dc);
            if (oc.IsLocalHost)
            {
                strMemoryMB = getLocalAttr("Win32_OperatingSystem", "TotalVirtualMemorySize");
            }
            else
            {
                strMemoryMB = getRemoteAttr("Win32_OperatingSystem", "TotalVirtualMemorySize", oc);
            }

            // TotalVirtualMemorySize comes back in kilobytes, and two integer divisions by 1024
            // give whole gigabytes, e.g. 16777216 becomes 16. An empty string from the helper
            // makes Convert.ToInt32 throw a FormatException.
            int result = Convert.ToInt32(strMemoryMB) / 1024 / 1024;

            return result;
        }

        /// <summary>
        /// 获取空闲物理内存大小
        /// </summary>
        /// <param name="dc"></param>
        /// <returns></returns>
        public static int GetOSFreePhysicalMemory(DetectorClass dc)
        {
            string strMemoryKB = "";
            OptionConfig oc = ConfigInfo.GetOptionConfig(dc);
            if (oc.IsLocalHost)
            {
                strMemoryKB = getLocalAttr("Win32_OperatingSystem", "FreePhysicalMemory");
            }
            else
            {
                strMemoryKB = getRemoteAttr("Win32_OperatingSystem", "FreePhysicalMemory", oc);
            }

            // FreePhysicalMemory is in kilobytes, and dividing twice truncates to whole gigabytes,
            // e.g. 3145728 becomes 3. Anything under 1048576 KB free therefore returns 0.
            int result = Convert.ToInt32(strMemoryKB) / 1024 / 1024;
            return result;
        }

        /// <summary>
        /// Runs the same query as GetOSFreePhysicalMemory but divides only once, so the result is
        /// in megabytes, e.g. 3145728 KB becomes 3072.
        /// </summary>
        public static int GetOSFreePhysicalMemory2(DetectorClass dc)
        {
            string strMemoryKB = "";
            OptionConfig oc = ConfigInfo.GetOptionConfig(dc);
            if (oc.IsLocalHost)
            {
                strMemoryKB = getLocalAttr("Win32_OperatingSystem", "FreePhysicalMemory");
            }
            else
            {
                strMemoryKB = getRemoteAttr("Win32_OperatingSystem", "FreePhysicalMemory", oc);
            }

            int result = Convert.ToInt32(strMemoryKB) / 1024;
            return result;
        }

        public static int GetOSTotalVisibleMemorySize(DetectorClass dc)
        {
            string strMemoryKB = "";
            OptionConfig oc = ConfigInfo.GetOptionConfig(dc);
            if (oc.IsLocalHost)
            {
                strMemoryKB = getLocalAttr("Win32_OperatingSystem", "TotalVisibleMemorySize");
            }
            else
            {
                strMemoryKB = getRemoteAttr("Win32_OperatingSystem", "TotalVisibleMemorySize", oc);
            }

            // TotalVisibleMemorySize is in kilobytes, and one division gives megabytes, e.g.
            // 8388608 becomes 8192, with any remainder truncated.
            int result = Convert.ToInt32(strMemoryKB) / 1024;
            return result;
        }

        /// <summary>
        /// Returns the process count as unconverted text, so an empty string from the helper comes
        /// back as is rather than throwing.
        /// </summary>
        public static string GetOSNumberOfProcesses(DetectorClass dc)
        {
            string strProcesses = "";
            OptionConfig oc = ConfigInfo.GetOptionConfig(dc);
            if (oc.IsLocalHost)
            {
                strProcesses = getLocalAttr("Win32_OperatingSystem", "NumberOfProcesses");
            }
            else
            {
                strProcesses = getRemoteAttr("Win32_OperatingSystem", "NumberOfProcesses", oc);
            }
            return strProcesses;
        }

        public static int GetDiskAllSize(DetectorClass dc)
        {
            List<Hashtable> list = new List<Hashtable>();
            OptionConfig oc = ConfigInfo.GetOptionConfig(dc);
            if (oc.IsLocalHost)
            {
                list = getLocalList("Win32_DiskDrive", "Size");
            }
            else
            {
                list = getRemoteList("Win32_DiskDrive", "Size", oc);
            }

            long totalGB = 0L;
            foreach (Hashtable line in list)
            {
                // Size is in bytes and 1073741824 is 1024 cubed. Each disk is truncated to whole
                // gigabytes before summing, so two disks of 500107862016 bytes give 465 + 465 =
                // 930.
                totalGB += Convert.ToInt64(line["Size"].ToString()) / 1073741824L;
            }
            return Convert.ToInt32(totalGB);
        }

        public static List<Hashtable> GetLogicDiskList(DetectorClass dc)
        {
            List<Hashtable> list = new List<Hashtable>();
            OptionConfig oc = ConfigInfo.GetOptionConfig(dc);
            if (oc.IsLocalHost)
            {
                // An empty attribute name makes the helper select every property, and DriveType=3
                // keeps only local fixed disks. Each Hashtable in the result describes one drive.
                list = getLocalList("Win32_LogicalDisk", "", " DriveType=3");
            }
            else
            {
                list = getRemoteList("Win32_LogicalDisk", "", " DriveType=3", oc);
            }
            return list;
        }

        public static string GetCPUInfo(DetectorClass dc)
        {
            List<Hashtable> list = new List<Hashtable>();
            OptionConfig oc = ConfigInfo.GetOptionConfig(dc);
            string strCPU = "";
            // The branch depends on the OS caption, which costs one more WMI query per call. On
            // Server 2003 NumberOfCores is not requested, so the core count shown is the number of
            // Win32_Processor rows and only the first row's name is used.
            if (GetOSVersion(dc).IndexOf("Server 2003") > -1)
            {
                if (oc.IsLocalHost)
                {
                    list = getLocalList("Win32_Processor", "Name");
                }
                else
                {
                    list = getRemoteList("Win32_Processor", "Name", oc);
                }
                strCPU = strCPU + list[0]["Name"] + " " + list.Count + "个核心";
            }
            else
            {
                if (oc.IsLocalHost)
                {
                    list = getLocalList("Win32_Processor", "Name,NumberOfCores");
                }
                else
                {
                    list = getRemoteList("Win32_Processor", "Name,NumberOfCores", oc);
                }
                foreach (Hashtable line in list)
                {
                    // Appends every processor's name and core count in turn with no separator
                    // between processors, so a two-socket machine yields both entries run
                    // together.
                    strCPU = strCPU + line["Name"].ToString() + "  " + line["NumberOfCores"].ToString() + "个核心";
                }
            }
            return strCPU;
        }

        public static long GetCPUPercentProcessorTime(DetectorClass dc)
        {
            List<Hashtable> list = new List<Hashtable>();
            OptionConfig oc = ConfigInfo.GetOptionConfig(dc);
            if (oc.IsLocalHost)
            {
                // The '_Total' instance gives the combined load over all processors. Formatted
                // data is already a percentage, so the first row's value is returned without
                // scaling.
                list = getLocalList("Win32_PerfFormattedData_PerfOS_Processor", "PercentProcessorTime", " Name='_Total'");
            }
            else
            {
                list = getRemoteList("Win32_PerfFormattedData_PerfOS_Processor", "PercentProcessorTime", " Name='_Total'", oc);
            }
            return Convert.ToInt64(list[0]["PercentProcessorTime"]);
        }

        public static long GetMemoryAvailable(DetectorClass dc)
        {
            List<Hashtable> list = new List<Hashtable>();
            OptionConfig oc = ConfigInfo.GetOptionConfig(dc);
            if (oc.IsLocalHost)
            {
                // AvailableMBytes is already in megabytes, so the raw value is returned without
                // conversion. Only the first row is read.
                list = getLocalList("Win32_PerfRawData_PerfOS_Memory", "AvailableMBytes");
            }
            else
            {
                list = getRemoteList("Win32_PerfRawData_PerfOS_Memory", "AvailableMBytes", oc);
            }
            return Convert.ToInt64(list[0]["AvailableMBytes"]);
        }

        public static long GetDiskFreeMB(DetectorClass dc)
        {
            List<Hashtable> list = new List<Hashtable>();
            OptionConfig oc = ConfigInfo.GetOptionConfig(dc);
            if (oc.IsLocalHost)
            {
                // The '_Total' instance of the formatted logical disk counters gives the summed
                // free space in megabytes across the logical disks.
                list = getLocalList("Win32_PerfFormattedData_PerfDisk_LogicalDisk", "FreeMegabytes", " Name='_Total'");
            }
            else
            {
                list = getRemoteList("Win32_PerfFormattedData_PerfDisk_LogicalDisk", "FreeMegabytes", " Name='_Total'", oc);
            }
            return Convert.ToInt64(list[0]["FreeMegabytes"]);
        }

        /// <summary>
        /// Builds a single-property WQL query against the local machine and returns the value from
        /// the first instance as a string. It returns an empty string when no instance exists or
        /// the property is null, and passes any exception on to the caller.
        /// </summary>
        private static string getLocalAttr(string ClassName, string AttrName)
        {
            try
            {
                ManagementObjectSearcher mos = new ManagementObjectSearcher(new WqlObjectQuery("select " + AttrName + " from " + ClassName + " "));
                if (mos.Get().Count == 0)
                {
                    return "";
                }
                // The loop returns on its first pass, so only the first instance is ever read even
                // when WMI returns several.
                foreach (ManagementObject mo in mos.Get())
                {
                    if (mo[AttrName] == null)
                    {
                        return "";
                    }
                    return mo[AttrName].ToString();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return "";
        }

        /// <summary>
        /// 获取其它机器的OS信息
        /// </summary>
        private static string getRemoteAttr(string ClassName, string AttrName, OptionConfig oc)
        {
            // Works as the remote counterpart of getLocalAttr: each call opens a fresh
            // authenticated connection to root\CIMV2 on MachineName, using the configured
            // credentials and the fixed authority string, then reads the first instance's
            // property.
            string remoteAttr = "";
            try
            {
                string strQuery = "select " + AttrName + " from " + ClassName + " ";
                ConnectionOptions Conn = new ConnectionOptions();
                Conn.Username = oc.UserName;
                Conn.Password = oc.Password;
                Conn.Authority = "ntlmdomain:DOMAIN";
                ManagementScope m = new ManagementScope("\\\\" + oc.MachineName + "\\root\\CIMV2", Conn);
                // Connecting before the search makes authentication and network failures surface
                // here as exceptions, which reach the catch below and are rethrown.
                m.Connect();

                ObjectQuery query = new ObjectQuery(strQuery);
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(m, query);
                if (searcher == null || searcher.Get().Count == 0)
                {
                    return "";
                }

                foreach (ManagementObject queryObj in searcher.Get())
                {
                    if (queryObj[AttrName] == null)
                    {
                        return "";
                    }
                    return queryObj[AttrName].ToString();
                }

            }
            catch (Exception e)
            {
                // Only an exception whose message is exactly "Invalid query " with its trailing
                // space is turned into an empty result. Every other failure goes back to the
                // caller.
                if (e.Message == "Invalid query ")
                {
                    remoteAttr = "";
                }
                else
                {
                    throw e;
                }
            }
            return remoteAttr;
        }

        /// <summary>
        /// 连接服务器并查询属性值 
        /// </summary>
        /// <returns></returns>
        private static List<Hashtable> getLocalList(string ClassName, string AttrName)
        {
            // Runs the query without a filter by passing an empty where clause.
            return getLocalList(ClassName, AttrName, "");
        }

        /// <summary>
        /// 连接服务器并查询属性值 
        /// </summary>
        /// <returns></returns>
        private static List<Hashtable> getLocalList(string ClassName, string AttrName, string whereStr)
        {
            try
            {
                // Position {0} takes the selected properties and {1} takes the class name. A
                // non-empty filter is appended after " where ".
                string where = "select {0} from {1}";
                if (!string.IsNullOrEmpty(whereStr))
                {
                    where += " where " + whereStr;
                }

                string SQL = "";
                // An empty attribute name selects every property. For example,
                // ("Win32_LogicalDisk", "", " DriveType=3") yields "select * from
                // Win32_LogicalDisk where  DriveType=3", and the doubled space is accepted by WQL.
                if (AttrName == "")
                {
                    SQL = string.Format(where, "*", ClassName);
                }
                else
                {
                    SQL = string.Format(where, AttrName, ClassName);
                }


                List<Hashtable> list = new List<Hashtable>();
                ManagementObjectSearcher mos = new ManagementObjectSearcher(new WqlObjectQuery(SQL));
                // Returns null rather than an empty list when nothing matches, whereas
                // getRemoteList returns an empty list in that case.
                if (mos.Get().Count == 0)
                {
                    return null;
                }
                foreach (ManagementObject mo in mos.Get())
                {
                    Hashtable line = new Hashtable();
                    // Copies each property the returned object carries into the row under its own
                    // name. A null value is stored as null rather than skipped.
                    foreach (PropertyData pd in mo.Properties)
                    {
                        line.Add(pd.Name, pd.Value);
                    }
                    list.Add(line);
                }
                return list;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Always reports success for the local machine without touching WMI. For a remote machine
        /// it reports whether an authenticated connection can be opened, and any exception during
        /// connecting yields false.
        /// </summary>
        public static bool IsConnect(DetectorClass dc)
        {
            OptionConfig oc = ConfigInfo.GetOptionConfig(dc);
            if (oc.IsLocalHost)
            {
                return true;
            }
            try
            {
                ConnectionOptions Conn = new ConnectionOptions();
                Conn.Username = oc.UserName;
                Conn.Password = oc.Password;
                Conn.Authority = "ntlmdomain:DOMAIN";
                ManagementScope m = new ManagementScope("\\\\" + oc.MachineName + "\\root\\CIMV2", Conn);
                m.Connect();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 连接服务器并查询属性值 
        /// </summary>
        /// <returns></returns>
        private static List<Hashtable> getRemoteList(string ClassName, string AttrName, OptionConfig oc)
        {
            // Runs the remote query without a filter by passing an empty where clause.
            return getRemoteList(ClassName, AttrName, "", oc);
        }

        /// <summary>
        /// 连接服务器并查询属性值 
        /// </summary>
        /// <returns></returns>
        private static List<Hashtable> getRemoteList(string ClassName, string AttrName, string whereStr, OptionConfig oc)
        {
            // Builds the same query text as the local version, then runs it through a fresh
            // authenticated connection. When nothing matches it returns the empty list instead of
            // null.
            List<Hashtable> list = new List<Hashtable>();
            try
            {
                string where = "select {0} from {1}";
                string SQL = "";
                if (!string.IsNullOrEmpty(whereStr))
                {
                    where += " where " + whereStr;
                }

                if (AttrName == "")
                {
                    SQL = string.Format(where, "*", ClassName);
                }
                else
                {
                    SQL = string.Format(where, AttrName, ClassName);
                }

                ConnectionOptions Conn = new ConnectionOptions();
                Conn.Username = oc.UserName;
                Conn.Password = oc.Password;
                Conn.Authority = "ntlmdomain:DOMAIN";
                ManagementScope m = new ManagementScope("\\\\" + oc.MachineName + "\\root\\CIMV2", Conn);
                m.Connect();

                ObjectQuery query = new ObjectQuery(SQL);

                //Execute the query
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(m, query);

                // Enumerates the results once and copies every property of each object into its
                // own Hashtable, in the order WMI returns the objects.
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    Hashtable line = new Hashtable();
                    foreach (PropertyData pd in queryObj.Properties)
                    {
                        line.Add(pd.Name, pd.Value);
                    }

                    list.Add(line);
                }

                return list;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reports a port as used when any active TCP connection has it as its local port or any
        /// TCP listener is bound to it. Errors are logged under the "SystemInfoHelper.CheckPortUse"
        /// tag and rethrown with their original stack.
        /// </summary>
        public static bool CheckPortUse(int iPort)
        {
            try
            {
                IPGlobalProperties ipProperties = IPGlobalProperties.GetIPGlobalProperties();
                TcpConnectionInformation[] tcpConnections = ipProperties.GetActiveTcpConnections();
                IPEndPoint[] tcpListeners = ipProperties.GetActiveTcpListeners();
                return tcpConnections.Any(tcpi => tcpi.LocalEndPoint.Port == iPort)
                    || tcpListeners.Any(p => p.Port == iPort);
            }
            catch (Exception e)
            {
                LogHelper.Error("SystemInfoHelper.CheckPortUse", e);
                throw;
            }
        }

        public static bool CheckPortUseByTelnet(int iPort)
        {
            using (TcpClient client = new TcpClient())
            {
                try
                {
                    client.Connect("127.0.0.1", iPort);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
