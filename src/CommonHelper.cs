/*
 * Static helpers for a Windows Forms host. They create and list folders under the application
 * startup path, pick a UI language from the exe config, and gather details about this machine and
 * its network. Network data comes from Netapi32 server enumeration, an ipconfig child process, WMI
 * adapter queries and DNS. Most of these helpers turn failures into an empty list, null, a fixed
 * string or false instead of throwing. IsLocalhost and ParseMachineName both accept "." and
 * "(local)" as aliases for this machine, so a host name typed by a user is tested and normalized
 * by the same rules.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Security;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace K3CloudAssistant.Common
{
    internal class CommonHelper
    {
        public const string RptExtName = ".kxml";

        /// <summary>
        /// Sequential layout mirrors the level-100 record that NetServerEnum writes: an int
        /// followed by a wide-string pointer. Marshal.SizeOf of this struct therefore gives the
        /// stride between records in the returned buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct _SERVER_INFO_100
        {
            internal int sv100_platform_id;

            [MarshalAs(UnmanagedType.LPWStr)]
            internal string sv100_name;
        }

        [DllImport("Netapi32", SetLastError = true), SuppressUnmanagedCodeSecurity]
        public static extern int NetApiBufferFree(IntPtr pBuf);

        /// <summary>
        /// GetNetworkComputers calls this at level 100 and always hands the filled buffer to
        /// NetApiBufferFree afterwards.
        /// </summary>
        [DllImport("Netapi32", CharSet = CharSet.Auto, SetLastError = true), SuppressUnmanagedCodeSecurity]
        public static extern int NetServerEnum(string ServerNane, int dwLevel, ref IntPtr pBuf, int dwPrefMaxLen, out int dwEntriesRead, out int dwTotalEntries, int dwServerType, string domain, out int dwResumeHandle);

        /// <summary>
        /// Returns the Image folder under the startup path, creating it on first use so callers can
        /// enumerate or write into it without checking.
        /// </summary>
        public static string GetImageath()
        {
            string path = Path.Combine(System.Windows.Forms.Application.StartupPath, "Image");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        public static List<string> GetImageFile()
        {
            List<string> files = new List<string>();
            // Any IO or access failure is swallowed, so the caller gets whatever names were
            // collected, usually an empty list.
            try
            {
                FileInfo[] fls = new DirectoryInfo(GetImageath()).GetFiles();
                foreach (FileInfo fl in fls)
                {
                    files.Add(fl.FullName);
                }
            }
            catch (Exception)
            { }
            return files;
        }

        /// <summary>
        /// The Language app setting in the exe config wins, and ResManager.Language is the fallback
        /// when that setting is missing or empty.
        /// </summary>
        public static string GetLanguage()
        {
            string lang = "";

            Configuration configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (configFile.AppSettings.Settings["Language"] != null)
            {
                lang = configFile.AppSettings.Settings["Language"].Value;
            }

            if (string.IsNullOrEmpty(lang))
            {
                lang = ResManager.Language;
            }

            // Only cht, en and chs are accepted, compared case-insensitively but returned with
            // their stored casing, so "EN" comes back as "EN" while "jp" becomes "chs".
            switch (lang.ToLower())
            {
                case "cht":
                case "en":
                case "chs":
                    return lang;
            }
            return "chs";
        }

        /// <summary>
        /// Same create-on-demand pattern as GetImageath, for the Log folder.
        /// </summary>
        public static string GetLogPath()
        {
            //如果存放日志文件的目录不存在则创建
            string logdirPath = Path.Combine(System.Windows.Forms.Application.StartupPath,"Log");
            if (!Directory.Exists(logdirPath))
            {
                Directory.CreateDirectory(logdirPath);
            }
            return logdirPath;
        }

        /// <summary>
        /// Lists the names of machines visible through NetServerEnum. Returns an empty list when
        /// the call reports a non-zero status, and null if the call or marshaling throws.
        /// </summary>
        public static ArrayList GetNetworkComputers()
        {
            int num = 1;
            int num2 = 2;
            IntPtr zero = IntPtr.Zero;
            IntPtr ptr2 = IntPtr.Zero;
            int num3 = 0;
            int num4 = 0;
            int resumeHandle = 0;
            int num5 = Marshal.SizeOf(typeof(_SERVER_INFO_100));
            ArrayList list = new ArrayList();
            try
            {
                // Level 100 selects the _SERVER_INFO_100 layout, and num3 receives how many
                // records the buffer holds.
                if (NetServerEnum(null, 100, ref zero, -1, out num3, out num4, num | num2, null, out resumeHandle) == 0)
                {
                    for (int i = 0; i < num3; i++)
                    {
                        // Record i sits at the buffer start plus i times the struct size; if num5
                        // were 16, i = 2 would be read at offset 32.
                        _SERVER_INFO_100 server_info_ = (_SERVER_INFO_100)Marshal.PtrToStructure((IntPtr)(((int)zero) + (i * num5)), typeof(_SERVER_INFO_100));
                        list.Add(server_info_.sv100_name);
                    }
                }
                return list;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                // Runs on success, failure and exception alike, so the buffer owned by the API is
                // released once per call.
                NetApiBufferFree(zero);
            }
        }

        /// <summary>
        /// Runs ipconfig /all without a window and keeps each trimmed output line that begins with
        /// the English label "Physical Address". The whole line is kept, label included, not just
        /// the address.
        /// </summary>
        public static List<string> GetMacByIPConfig()
        {
            List<string> macList = new List<string>();

            ProcessStartInfo info = new ProcessStartInfo("ipconfig", "/all");
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.CreateNoWindow = true;
            Process pro = Process.Start(info);
            StreamReader reader = pro.StandardOutput;
            string line = reader.ReadLine();
            while (!reader.EndOfStream)
            {
                if (!string.IsNullOrEmpty(line))
                {
                    line = line.Trim();
                    if (line.StartsWith("Physical Address"))
                    {
                        macList.Add(line);
                    }
                }
                line = reader.ReadLine();
            }
            // The output is drained before waiting, since waiting first could block while the
            // redirected pipe is full.
            pro.WaitForExit();
            pro.Close();
            reader.Close();
            return macList;
        }

        /// <summary>
        /// Returns the MacAddress of the first adapter that WMI reports as IPEnabled, "" when none
        /// is, and "unknow" if the query or a property read throws.
        /// </summary>
        public static string GetMacAddress()
        {
            try
            {
                string macstr = ""; ;
                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    if ((bool)mo["IPEnabled"] == true)
                    {
                        macstr = mo["MacAddress"].ToString();
                        break;
                    }
                }
                return macstr;
            }
            catch
            {
                return "unknow";
            }
        }

        /// <summary>
        /// Decides whether a host string names this machine, checking cheap aliases first, then IP
        /// literals, then DNS resolution. A null or empty name counts as local.
        /// </summary>
        public static bool IsLocalhost(string hostName)
        {
            bool isLocalhost = false;
            if (string.IsNullOrEmpty(hostName))
            {
                return true;
            }
            hostName = hostName.Trim();

            string machineName = Environment.MachineName;

            // "." and "(local)" are accepted as aliases, compared case-insensitively just like the
            // machine name.
            if (hostName == "." ||
                string.Compare(hostName, "(local)", true) == 0 ||
                string.Compare(machineName, hostName, true) == 0)
            {
                return true;
            }

            System.Net.IPAddress ipAddr = null;
            if (System.Net.IPAddress.TryParse(hostName, out ipAddr))
            {
                Regex regRealhost = new Regex(@"^127.[0-9]{1,3}.[0-9]{1,3}.[0-9]{1,3}$");
                Match matchRealhost = regRealhost.Match(hostName);
                if (matchRealhost.Success)
                {
                    return true;
                }
                try
                {
                    // Any other literal must equal one of the addresses this machine's own name
                    // resolves to; a DNS failure yields false.
                    System.Net.IPAddress[] ipAddrList = System.Net.Dns.GetHostAddresses(Environment.MachineName);
                    foreach (System.Net.IPAddress ipItem in ipAddrList)
                    {
                        if (ipItem.Equals(ipAddr))
                        {
                            return true;
                        }
                    }
                }
                catch (Exception)
                {
                    return false;
                }
                return isLocalhost;
            }
            try
            {
                // For a name, each address it resolves to is compared with each local address, and
                // the first match returns true. Resolution errors return false.
                System.Net.IPHostEntry hostEntry = System.Net.Dns.GetHostEntry(hostName);
                if (hostEntry == null)
                {
                    return isLocalhost;
                }
                foreach (System.Net.IPAddress ipAddrItem in hostEntry.AddressList)
                {
                    System.Net.IPAddress[] ipAddrList2 = System.Net.Dns.GetHostAddresses(Environment.MachineName);
                    foreach (System.Net.IPAddress ipItem2 in ipAddrList2)
                    {
                        if (ipItem2.Equals(ipAddrItem))
                        {
                            isLocalhost = true;
                            break;
                        }
                    }
                    if (isLocalhost)
                    {
                        return isLocalhost;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return isLocalhost;
        }

        /// <summary>
        /// Maps "." and "(local)" to Environment.MachineName. Other input comes back as passed in,
        /// before trimming, so " srv " stays " srv ", and null or empty becomes "".
        /// </summary>
        public static string ParseMachineName(string hostName)
        {
            string machineName = hostName;
            if (string.IsNullOrEmpty(hostName))
            {
                return "";
            }
            hostName = hostName.Trim();

            if (hostName == "." ||
                string.Compare(hostName, "(local)", true) == 0)
            {
                return Environment.MachineName;
            }
            return machineName;
        }
    }
}
