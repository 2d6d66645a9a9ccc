/*
 * Answers questions about the local machine or a remote one for the detectors: host names, file
 * paths, registry strings, disks, directory permissions and whether accounts exist. Each public
 * method asks ConfigInfo.GetOptionConfig for the role's OptionConfig. When IsLocalHost is true it
 * uses managed APIs. Otherwise it reaches the machine named there through WMI in root\cimv2 with
 * the configured credentials, or through the administrative share for file reads. The private
 * helpers at the end build every WMI call, and GetRegString hides the local and remote registry
 * paths behind one call.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// 系统信息Helper：本机用托管API，远程机器通过WMI，机器与账号取自ConfigInfo.GetOptionConfig
    /// </summary>
    public static class SystemInfoHelper
    {
        /// <summary>
        /// Framework folder names by FrameworkVersion ordinal. Policy\v1.1 holds a value named
        /// 4322 when that framework is installed, and so on for each version.
        /// </summary>
        private static readonly string[] s_fxVersions = { "v1.0.3705", "v1.1.4322", "v2.0.50727", "v4.0.30319" };

        /// <summary>
        /// 取得机器名与IP，[0]为机器名，[1]为IPv4地址
        /// </summary>
        public static string[] GetHostNameAndIp(string nameOrIp)
        {
            IPAddress tIp;
            // A literal address is kept as given and only its name is looked up; a host name goes
            // through a forward lookup instead.
            if (IPAddress.TryParse(nameOrIp, out tIp))
            {
                string tName = nameOrIp;
                try
                {
                    // This is a reverse lookup, and only SocketException is caught, so any other
                    // failure propagates to the caller.
                    tName = Dns.GetHostEntry(tIp).HostName;
                }
                catch (SocketException)
                {
                    // An address without a reverse entry keeps the address as its name.
                }
                return new string[] { tName, nameOrIp };
            }
            // A name that DNS cannot resolve throws SocketException to the caller.
            IPHostEntry tEntry = Dns.GetHostEntry(nameOrIp);
            // IPv4 is preferred; without an IPv4 address the first address of any family is used,
            // and an empty list makes First throw.
            IPAddress tAddr = tEntry.AddressList.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? tEntry.AddressList.First();
            return new string[] { tEntry.HostName, tAddr.ToString() };
        }

        /// <summary>
        /// 取得Hosts文件路径（目标机器上的本地路径）
        /// </summary>
        public static string GetHostsFilePath(string machine, DetectorClass dc)
        {
            string sSystemDir;
            OptionConfig oc = ConfigInfo.GetOptionConfig(dc);
            if (oc.IsLocalHost)
            {
                sSystemDir = Environment.SystemDirectory;
            }
            else
            {
                // The machine argument matters only for remote roles: it replaces MachineName on
                // the returned OptionConfig so the WMI query goes to that machine.
                oc.MachineName = machine;
                // SystemDirectory is read as the target sees it, for example C:\Windows\system32,
                // so the result is a path local to that machine; an empty query result leaves only
                // \drivers\etc\hosts.
                sSystemDir = GetFirstValue("select SystemDirectory from Win32_OperatingSystem", "SystemDirectory", oc);
            }
            return sSystemDir + "\\drivers\\etc\\hosts";
        }

        /// <summary>
        /// 取得K/3中间层配置文件KDCom.cfg的路径（目标机器上的本地路径）
        /// </summary>
        public static string GetCFGFilePath(string machine, DetectorClass dc)
        {
            // The Wow6432Node key is tried first, then the native key, as DBFileDirDetector does.
            string sPath = GetRegString(@"SOFTWARE\Wow6432Node\KINGDEE\KDPRODUCT", "Path", dc);
            // GetRegString gives an empty string for a missing value, and that is what moves the
            // lookup on to the native key.
            if (sPath.Length == 0)
            {
                sPath = GetRegString(@"SOFTWARE\KINGDEE\KDPRODUCT", "Path", dc);
            }
            // Path is joined without a separator, so it has to end with a backslash; if neither
            // key has the value, the result is the relative KDSYSTEM\KDCom.cfg.
            return sPath + @"KDSYSTEM\KDCom.cfg";
        }

        /// <summary>
        /// 读取文件的全部行；远程机器的文件经管理共享(C$)读取
        /// </summary>
        public static List<string> GetFileRomte(string path, DetectorClass dc)
        {
            OptionConfig oc = ConfigInfo.GetOptionConfig(dc);
            if (!oc.IsLocalHost)
            {
                // C:\Windows\System32\drivers\etc\hosts becomes
                // \\machine\C$\Windows\System32\drivers\etc\hosts, so the path must begin with a
                // drive letter and a colon; the OptionConfig credentials are not used, and the
                // read runs as the current user.
                path = "\\\\" + oc.MachineName + "\\" + path.Substring(0, 1) + "$" + path.Substring(2);
            }
            // Hosts and cfg files are written in the system's ANSI code page.
            return new List<string>(File.ReadAllLines(path, Encoding.Default));
        }

        /// <summary>
        /// 目录是否存在
        /// </summary>
        public static bool IsDirectoryExists(string path, DetectorClass dc)
        {
            OptionConfig oc = ConfigInfo.GetOptionConfig(dc);
            if (oc.IsLocalHost)
            {
                return Directory.Exists(path);
            }
            // A Win32_Directory row with exactly that name means the folder exists; C:\Temp is
            // sent as 'C:\\Temp'.
            return Query("select Name from Win32_Directory where Name='" + EscapeWqlValue(path) + "'", oc).Count > 0;
        }

        /// <summary>
        /// 本机账号或组是否存在
        /// </summary>
        public static bool IsLocalAccountExists(string account, DetectorClass dc)
        {
            OptionConfig oc = ConfigInfo.GetOptionConfig(dc);
            if (oc.IsLocalHost)
            {
                try
                {
                    // Translating to a SID succeeds only for a name Windows can resolve;
                    // IdentityNotMappedException means there is no such account, and any other
                    // exception propagates.
                    new NTAccount(account).Translate(typeof(SecurityIdentifier));
                    return true;
                }
                catch (IdentityNotMappedException)
                {
                    return false;
                }
            }
            // Remote machines are asked only about local accounts and groups, through
            // Win32_Account with LocalAccount=True.
            return GetAccountSid(account, oc) != null;
        }

        /// <summary>
        /// 是否已安装指定版本的.NET Framework
        /// </summary>
        public static bool IsDotNetFxInstalled(FrameworkVersion version, DetectorClass dc)
        {
            // For v4.0.30319 this reads the value 30319 under Policy\v4.0, and any non-empty
            // string counts as installed; an enum value past the array's four entries throws.
            string sFx = s_fxVersions[(int)version];
            return GetRegString(@"SOFTWARE\Microsoft\.NETFramework\Policy\" + sFx.Substring(0, 4), sFx.Substring(5), dc).Length > 0;
        }

        /// <summary>
        /// 指定版本的ASP.NET是否已注册到IIS(aspnet_regiis -i 写入ASP.NET\版本号键)
        /// </summary>
        public static bool IsAspNetRegistered(FrameworkVersion version, DetectorClass dc)
        {
            // v2.0.50727 becomes the key ASP.NET\2.0.50727.0, and any non-empty DllFullPath there
            // counts as registered.
            return GetRegString(@"SOFTWARE\Microsoft\ASP.NET\" + s_fxVersions[(int)version].Substring(1) + ".0", "DllFullPath", dc).Length > 0;
        }

        /// <summary>
        /// 取得.NET Framework安装根目录，带结尾的\，如 C:\Windows\Microsoft.NET\Framework\
        /// </summary>
        public static string GetDotnetFrameworkPath(DetectorClass dc)
        {
            return GetRegString(@"SOFTWARE\Microsoft\.NETFramework", "InstallRoot", dc);
        }

        /// <summary>
        /// 取得磁盘的文件系统，如 NTFS；drive 形如 C:
        /// </summary>
        public static string GetLogicalDiskFileSystem(string drive, DetectorClass dc)
        {
            OptionConfig oc = ConfigInfo.GetOptionConfig(dc);
            if (oc.IsLocalHost)
            {
                // DriveInfo accepts a name like C:, and DriveFormat throws when the drive is not
                // ready.
                return new DriveInfo(drive).DriveFormat;
            }
            // The remote result is empty when no disk has that DeviceID.
            return GetFirstValue("select FileSystem from Win32_LogicalDisk where DeviceID='" + EscapeWqlValue(drive) + "'", "FileSystem", oc);
        }

        /// <summary>
        /// 取得磁盘的总大小与剩余空间(字节)；drive 形如 C:
        /// </summary>
        public static void GetLogicalDiskSize(string drive, out ulong size, out ulong freeSpace, DetectorClass dc)
        {
            OptionConfig oc = ConfigInfo.GetOptionConfig(dc);
            if (oc.IsLocalHost)
            {
                DriveInfo tDrive = new DriveInfo(drive);
                size = (ulong)tDrive.TotalSize;
                freeSpace = (ulong)tDrive.TotalFreeSpace;
                return;
            }
            // Both values stay 0 when no remote disk has that DeviceID.
            size = 0;
            freeSpace = 0;
            foreach (ManagementObject mo in Query("select Size,FreeSpace from Win32_LogicalDisk where DeviceID='" + EscapeWqlValue(drive) + "'", oc))
            {
                size = Convert.ToUInt64(mo["Size"]);
                freeSpace = Convert.ToUInt64(mo["FreeSpace"]);
            }
        }

        /// <summary>
        /// 字节数换算为带单位的大小，如 1.50GB
        /// </summary>
        public static string ChangeDiskSizeToUnit(double size)
        {
            string[] lUnits = { "B", "KB", "MB", "GB", "TB" };
            int i = 0;
            // Divides by 1024 until the value drops below 1024 or reaches TB: 1536 gives 1.5KB,
            // 500 gives 500B, and sizes past 1024 TB stay in TB with a larger number; the 0.##
            // format drops trailing zeros.
            while (size >= 1024 && i < lUnits.Length - 1)
            {
                size /= 1024;
                i++;
            }
            return size.ToString("0.##") + lUnits[i];
        }

        /// <summary>
        /// 取得操作系统信息(Win32_OperatingSystem的Name、Version)
        /// </summary>
        public static ManagementObjectCollection GetOpationSystemInfo(DetectorClass dc)
        {
            // Unlike most methods here, this one always uses WMI, through the localhost scope when
            // the role is local.
            return Query("select Name,Version from Win32_OperatingSystem", ConfigInfo.GetOptionConfig(dc));
        }

        /// <summary>
        /// 执行命令行；本机等待其结束，远程机器通过Win32_Process.Create启动
        /// </summary>
        public static void ExecuteCommandLine(string cmd, DetectorClass dc)
        {
            OptionConfig oc = ConfigInfo.GetOptionConfig(dc);
            if (oc.IsLocalHost)
            {
                WindowsHelper.RunCmd(cmd);
                return;
            }
            using (ManagementClass tProcess = new ManagementClass(GetScope(oc), new ManagementPath("Win32_Process"), null))
            {
                // The remote command runs under cmd.exe /c so built-in commands work; the call
                // returns once Create has run, without waiting for the command to finish.
                tProcess.InvokeMethod("Create", new object[] { "cmd.exe /c " + cmd });
            }
        }

        /// <summary>
        /// 检查账号对目录是否有指定权限。只看该账号自身的允许/拒绝项，不展开组成员；Inherit不参与检查
        /// </summary>
        public static bool CheckDirectoryPermision(string account, AccessPrivileges privileges, string path, DetectorClass dc)
        {
            // Rights are gathered as bit masks: tAllow and tDeny are the unions of all matching
            // allow and deny entries, local or remote.
            uint tNeed = (uint)GetRights(privileges);
            uint tAllow = 0, tDeny = 0;
            OptionConfig oc = ConfigInfo.GetOptionConfig(dc);
            if (oc.IsLocalHost)
            {
                // Explicit and inherited rules are both read, with names resolved as NTAccount so
                // that IsAccount can compare them.
                foreach (FileSystemAccessRule rule in Directory.GetAccessControl(path).GetAccessRules(true, true, typeof(NTAccount)))
                {
                    // Inherit-only entries apply to children, not to the folder itself.
                    if (!IsAccount(rule.IdentityReference.Value, account) || (rule.PropagationFlags & PropagationFlags.InheritOnly) != 0)
                    {
                        continue;
                    }
                    if (rule.AccessControlType == AccessControlType.Allow)
                    {
                        tAllow |= (uint)rule.FileSystemRights;
                    }
                    else
                    {
                        tDeny |= (uint)rule.FileSystemRights;
                    }
                }
            }
            else
            {
                // Remote entries come from the Win32_LogicalFileSecuritySetting descriptor; a
                // missing DACL gives an empty list and so a failed check.
                foreach (ManagementBaseObject ace in GetDacl(path, oc, out _, out _))
                {
                    ManagementBaseObject tTrustee = (ManagementBaseObject)ace["Trustee"];
                    // AceFlags 0x8 is INHERIT_ONLY_ACE; AceType 0 allows, 1 denies.
                    if (!IsAccount(Convert.ToString(tTrustee["Name"]), account) || (Convert.ToUInt32(ace["AceFlags"]) & 0x8) != 0)
                    {
                        continue;
                    }
                    if (Convert.ToUInt32(ace["AceType"]) == 0)
                    {
                        tAllow |= Convert.ToUInt32(ace["AccessMask"]);
                    }
                    else
                    {
                        tDeny |= Convert.ToUInt32(ace["AccessMask"]);
                    }
                }
            }
            // If FullControl is allowed but Delete is denied, the Delete bits are cleared and a
            // FullControl check fails; when the needed mask is 0, as when only Inherit is asked
            // for, the check passes.
            return (tAllow & ~tDeny & tNeed) == tNeed;
        }

        /// <summary>
        /// 为账号添加目录的允许权限，Inherit时子目录与文件继承。成功返回true
        /// </summary>
        public static bool SetDirectoryPermision(string account, AccessPrivileges privileges, string path, DetectorClass dc)
        {
            // Inherit is read here only for propagation, because GetRights maps only the other
            // flags to rights.
            bool bInherit = (privileges & AccessPrivileges.Inherit) != 0;
            try
            {
                OptionConfig oc = ConfigInfo.GetOptionConfig(dc);
                if (oc.IsLocalHost)
                {
                    DirectorySecurity tSecurity = Directory.GetAccessControl(path);
                    // The new allow rule is added to the rules already on the folder, and
                    // SetAccessControl writes the whole descriptor back.
                    tSecurity.AddAccessRule(new FileSystemAccessRule(account, GetRights(privileges),
                        bInherit ? InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit : InheritanceFlags.None,
                        PropagationFlags.None, AccessControlType.Allow));
                    Directory.SetAccessControl(path, tSecurity);
                    return true;
                }
                ManagementScope scope = GetScope(oc);
                // The account's SID is resolved first; an unknown account is logged and reported
                // as false without anything being changed.
                string sSid = GetAccountSid(account, oc);
                if (sSid == null)
                {
                    LogHelper.Error("SystemInfoHelper.SetDirectoryPermision: " + account + " not found");
                    return false;
                }
                ManagementObject tTrustee = new ManagementClass(scope, new ManagementPath("Win32_Trustee"), null).CreateInstance();
                // Win32_Trustee needs the binary form of the SID, which is read from the matching
                // Win32_SID instance.
                tTrustee["SID"] = new ManagementObject(scope, new ManagementPath("Win32_SID.SID='" + sSid + "'"), null)["BinaryRepresentation"];
                ManagementObject tAce = new ManagementClass(scope, new ManagementPath("Win32_ACE"), null).CreateInstance();
                tAce["Trustee"] = tTrustee;
                tAce["AccessMask"] = (uint)GetRights(privileges);
                // 0x3 is OBJECT_INHERIT_ACE | CONTAINER_INHERIT_ACE.
                tAce["AceFlags"] = bInherit ? 3u : 0u;
                // AceType 0 is an allow entry, the only kind this method writes.
                tAce["AceType"] = 0u;
                // The new entry is appended to the current DACL, so existing entries remain when
                // the same descriptor is written back.
                List<ManagementBaseObject> lDacl = new List<ManagementBaseObject>(GetDacl(path, oc, out ManagementBaseObject tDescriptor, out ManagementObject tSetting));
                lDacl.Add(tAce);
                tDescriptor["DACL"] = lDacl.ToArray();
                // SetSecurityDescriptor returns 0 on success, and any other code becomes false.
                return Convert.ToUInt32(tSetting.InvokeMethod("SetSecurityDescriptor", new object[] { tDescriptor })) == 0;
            }
            catch (Exception ex)
            {
                // Any failure, local or remote, is logged and becomes false, so a missing folder
                // and denied access both come back as false.
                LogHelper.Error("SystemInfoHelper.SetDirectoryPermision", ex);
                return false;
            }
        }

        /// <summary>
        /// AccessPrivileges换算为文件系统权限
        /// </summary>
        private static FileSystemRights GetRights(AccessPrivileges privileges)
        {
            // FullControl overrides every other flag; otherwise each flag adds its rights, and
            // Inherit adds none, so Read with Delete gives Read | Delete.
            if ((privileges & AccessPrivileges.FullControl) != 0)
            {
                return FileSystemRights.FullControl;
            }
            FileSystemRights tRights = 0;
            if ((privileges & AccessPrivileges.Read) != 0) tRights |= FileSystemRights.Read;
            if ((privileges & AccessPrivileges.Write) != 0) tRights |= FileSystemRights.Write;
            if ((privileges & AccessPrivileges.Delete) != 0) tRights |= FileSystemRights.Delete;
            if ((privileges & AccessPrivileges.Execute) != 0) tRights |= FileSystemRights.ExecuteFile;
            return tRights;
        }

        /// <summary>
        /// "BUILTIN\Users" 与 "Users" 视为同一账号
        /// </summary>
        private static bool IsAccount(string name, string account)
        {
            // NT AUTHORITY\NETWORK SERVICE matches NETWORK SERVICE by the suffix test, but only
            // the entry's name is checked for a domain part, so a qualified account argument never
            // matches a bare name.
            return string.Equals(name, account, StringComparison.OrdinalIgnoreCase)
                || name.EndsWith("\\" + account, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 远程目录的DACL(Win32_ACE数组)
        /// </summary>
        private static ManagementBaseObject[] GetDacl(string path, OptionConfig oc, out ManagementBaseObject descriptor, out ManagementObject setting)
        {
            // The key value is escaped, so C:\Data appears as C:\\Data in the object path.
            setting = new ManagementObject(GetScope(oc), new ManagementPath("Win32_LogicalFileSecuritySetting.Path='" + EscapeWqlValue(path) + "'"), null);
            // The Descriptor out value is a Win32_SecurityDescriptor; both it and the setting are
            // handed back so that SetDirectoryPermision can write a changed DACL through the same
            // setting.
            descriptor = (ManagementBaseObject)setting.InvokeMethod("GetSecurityDescriptor", null, null)["Descriptor"];
            // A descriptor without a DACL gives an empty array.
            return (ManagementBaseObject[])descriptor["DACL"] ?? new ManagementBaseObject[0];
        }

        /// <summary>
        /// 远程机器上本机账号或组的SID，不存在返回null
        /// </summary>
        private static string GetAccountSid(string account, OptionConfig oc)
        {
            // Only local accounts are searched, and the name is matched without any domain part.
            string sSid = GetFirstValue("select SID from Win32_Account where LocalAccount=True and Name='" + EscapeWqlValue(account) + "'", "SID", oc);
            return sSid.Length > 0 ? sSid : null;
        }

        /// <summary>
        /// HKLM下的字符串值，本机经RegistryHelper读取，远程经WMI StdRegProv；不存在返回""
        /// </summary>
        private static string GetRegString(string subKey, string name, DetectorClass dc)
        {
            if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
            {
                return RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine, subKey, name).ToString();
            }
            return RegistryHelper.GetRemoteRegistryValue(RegistryHive.LocalMachine, subKey, name, RegistryValueKind.String, dc).ToString();
        }

        /// <summary>
        /// root\cimv2：本机不带账号，远程带OptionConfig的账号
        /// </summary>
        private static ManagementScope GetScope(OptionConfig oc)
        {
            if (oc.IsLocalHost)
            {
                // WMI refuses explicit credentials on local connections, so the local scope
                // carries none.
                return new ManagementScope("\\\\localhost\\root\\cimv2");
            }
            // The remote scope logs on with the UserName and Password from OptionConfig; the
            // connection is made when a query or method call first uses the scope.
            return new ManagementScope("\\\\" + oc.MachineName + "\\root\\cimv2", new ConnectionOptions() { Username = oc.UserName, Password = oc.Password });
        }

        private static ManagementObjectCollection Query(string wql, OptionConfig oc)
        {
            // Each call builds a new scope, so every query connects again.
            return new ManagementObjectSearcher(GetScope(oc), new ObjectQuery(wql)).Get();
        }

        /// <summary>
        /// 查询结果第一行的属性值，无结果返回""
        /// </summary>
        private static string GetFirstValue(string wql, string property, OptionConfig oc)
        {
            foreach (ManagementObject mo in Query(wql, oc))
            {
                // Returns at the first object, and Convert.ToString turns a null property into an
                // empty string.
                return Convert.ToString(mo[property]);
            }
            return "";
        }

        /// <summary>
        /// 转义WQL字符串值中的\与'
        /// </summary>
        private static string EscapeWqlValue(string value)
        {
            // Backslashes are doubled first so that the ones added before quotes are not doubled
            // again: a'b\c becomes a\'b\\c.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
