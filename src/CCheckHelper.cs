/*
 * Inspects the local machine for the installed product and its roles, validates installation
 * media, folders, IP text and the OS version, repoints remote component registration at a chosen
 * server, and computes MD5 file hashes. Every product lookup reads the Path or Version value of a
 * KDPRODUCT, KDCLIENT, KDSERVER or KDMIDDLEWARE subkey under a registry root chosen by OS bitness.
 * On a 64-bit system that root goes through the Wow6432Node view. Most methods catch exceptions,
 * log them through LogHelper, and return an empty string, null, false or a default version instead
 * of throwing. The two MD5 helpers throw ArgumentException for a missing file, and TestMidConnect
 * needs ConfigVar.m_K3Version set and its helper executables in the application's base directory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Diagnostics;
using System.Net;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// Stateless helper with no fields; every member except TestAppServer is static, so calls need
    /// no instance and no set-up order.
    /// </summary>
    public class CCheckHelper
    {
        /// <summary>
        /// 获取已安装的产品类型
        /// </summary>
        /// <returns></returns>
        public static string GetInstallK3Type()
        {
            try
            {
                string sK3Type = "";

                // On a 64-bit OS the 32-bit registry view lives under Wow6432Node, so the root is
                // picked by bitness; it ends in a backslash so subkey names can be appended
                // directly.
                string sReqPath = WindowsHelper.GetWindowsBits() == WindowsHelper.WindowsBits.OS64Bits
                      ? @"SOFTWARE\Wow6432Node\KINGDEE\"
                      : @"SOFTWARE\KINGDEE\";
                // Each role flag is true when that subkey's Path value is non-empty; the KDPRODUCT
                // flag acts as the gate for all the others below.
                bool bPrePAth = !(RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine,
                           sReqPath + "KDPRODUCT", "Path").ToString()).Equals("");
                bool bClientPath = !RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine,
                  sReqPath + "KDCLIENT", "Path").ToString().Equals("");
                bool bSerPath = !RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine,
                    sReqPath + "KDSERVER", "Path").ToString().Equals("");
                bool bMWPath = !RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine,
                    sReqPath + "KDMIDDLEWARE", "Path").ToString().Equals("");

                // The database role comes from a file, not a key: PKDAc.dll must exist under
                // KDSYSTEM in the product path, which is concatenated without adding a separator.
                string sPkdacPath = RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine,
                   sReqPath + "KDPRODUCT", "Path").ToString();
                bool bSqlPath = false;
                if (sPkdacPath != "" && System.IO.File.Exists(sPkdacPath + @"KDSYSTEM\PKDAc.dll"))
                {
                    bSqlPath = true;
                }
                // Without a product Path the other flags are ignored and an empty string is
                // returned, even if client or server subkeys exist.
                if (!bPrePAth)
                {
                    return sK3Type;
                }
                // Roles are appended in a fixed order and joined by '+'; e.g. client and database
                // found gives "Client+DBServer", and all four gives
                // "Client+WEBServer+AppServer+DBServer".
                if (bClientPath)
                    sK3Type += sK3Type.Equals("") ? "Client" : "+Client";
                if (bSerPath)
                {
                    sK3Type += sK3Type.Equals("") ? "WEBServer" : "+WEBServer";
                }
                if (bMWPath)
                {
                    sK3Type += sK3Type.Equals("") ? "AppServer" : "+AppServer";
                }
                if (bSqlPath)
                {
                    sK3Type += sK3Type.Equals("") ? "DBServer" : "+DBServer";
                }
                LogHelper.Debug("sK3Type: " + sK3Type);
                return sK3Type;
            }
            catch (Exception ex)
            {
                // A registry or file error gives the same empty string as "nothing installed", so
                // callers cannot tell the two apart.
                LogHelper.Error("CCheckHelper->GetInstallK3Type:", ex);
                return "";
            }
        }

        /// <summary>
        /// 检测应用服务器是否有远程访问权限
        /// </summary>
        /// <param name="sAppServerIp"></param>
        /// <returns></returns>
        public Boolean TestAppServer(string sAppServerIp)
        {
            return false;
        }

        /// <summary>
        /// Builds the full client executable path from the product Path and ConfigVar.m_K3Version;
        /// on any exception it returns null rather than an empty string.
        /// </summary>
        public static string GetK3ClientPath()
        {
            try
            {
                string sReqPath = WindowsHelper.GetWindowsBits() == WindowsHelper.WindowsBits.OS64Bits
                      ? @"SOFTWARE\Wow6432Node\KINGDEE\"
                      : @"SOFTWARE\KINGDEE\";

                string sMainName = "K3MainNet";

                // "5" and "6" map to K3MainNet, "4" to KDMainNet, and any other value, including
                // null, falls to the default kdmain.
                switch (ConfigVar.m_K3Version)
                {
                    case "6":
                    case "5":
                        sMainName = "K3MainNet";
                        break;
                    case "4":
                        sMainName = "KDMainNet";
                        break;
                    default:
                        sMainName = "kdmain";
                        break;
                }

                // The executable name is appended directly to Path, so the result is a valid file
                // path only when the stored Path ends with a backslash; e.g. version "4" gives
                // Path followed by KDMainNet.exe.
                string sK3Path = RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine,
                    sReqPath + "KDPRODUCT", "Path").ToString() + sMainName + ".exe";
                return sK3Path;
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetK3ClientPath", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the raw product Path value unchanged, or null when reading it throws.
        /// </summary>
        public static string GetK3Path()
        {
            try
            {
                string sReqPath = WindowsHelper.GetWindowsBits() == WindowsHelper.WindowsBits.OS64Bits
                      ? @"SOFTWARE\Wow6432Node\KINGDEE\"
                      : @"SOFTWARE\KINGDEE\";


                string sK3Path = RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine,
                 sReqPath + "KDPRODUCT", "Path").ToString();
                return sK3Path;
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetK3Path", ex);
                return null;
            }
        }
        /// <summary>
        /// 判断云星空产品是否已安装
        /// </summary>
        /// <returns></returns>
        public static Boolean CheckK3Exist(out string sVersion)
        {
            // Set before anything else, so the out value is empty whenever the product is absent
            // or the lookup throws.
            sVersion = "";
            try
            {

                string sReqPath = WindowsHelper.GetWindowsBits() == WindowsHelper.WindowsBits.OS64Bits
                      ? @"SOFTWARE\Wow6432Node\KINGDEE\"
                      : @"SOFTWARE\KINGDEE\";


                Boolean bSqlPath = !(RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine,
                sReqPath + "KDPRODUCT", "Path").ToString()).Equals("");
                // The Version value is read only after a non-empty Path confirms the product is
                // present.
                if (bSqlPath)
                {
                    sVersion = RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine,
                    sReqPath + "KDPRODUCT", "Version").ToString();
                }
                return bSqlPath;

            }
            catch (Exception ex)
            {
                LogHelper.Error("CCheckHelper->CheckK3Exist", ex);
                return false;
            }
        }

        /// <summary>
        /// Same Path test as the overload above without reading the version; TestMidConnect uses it
        /// to choose its command sequence and its recovery step.
        /// </summary>
        public static Boolean CheckK3Exist()
        {

            try
            {
                string sReqPath = WindowsHelper.GetWindowsBits() == WindowsHelper.WindowsBits.OS64Bits
                     ? @"SOFTWARE\Wow6432Node\KINGDEE\"
                     : @"SOFTWARE\KINGDEE\";


                Boolean bSqlPath = !(RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine,
                sReqPath + "KDPRODUCT", "Path").ToString()).Equals("");
                return bSqlPath;

            }
            catch (Exception ex)
            {
                LogHelper.Error("CCheckHelper->CheckK3Exist", ex);
                return false;
            }
        }

        /// <summary>
        /// Repoints remote registration of KdSvrmgr at sServerIp and test-creates the LicenseMgr
        /// COM object. The command sequence depends on whether the product is installed locally,
        /// and the method returns true when no step throws.
        /// </summary>
        public static Boolean TestMidConnect(string sServerIp)
        {
            // The name is placed unquoted into command lines, so only letters, digits, dots,
            // hyphens and underscores pass; a null or empty value skips this check.
            if (!string.IsNullOrEmpty(sServerIp) && !Regex.IsMatch(sServerIp, @"^[A-Za-z0-9.\-_]+$"))
            {
                LogHelper.Error("CCheckHelper->TestMidConnect: invalid server name");
                return false;
            }
            string sClireg32Path = "";
            // clireg32.exe is expected in SysWOW64 on 64-bit systems and in system32 otherwise;
            // both branches below copy it there from the base directory when it is missing.
            if (WindowsHelper.GetWindowsBits() == WindowsHelper.WindowsBits.OS64Bits)
            {
                sClireg32Path = WindowsHelper.GetSystemDriver() + @"Windows\SysWOW64\clireg32.exe";
            }
            else
            {
                sClireg32Path = WindowsHelper.GetSystemDriver() + @"Windows\system32\clireg32.exe";
            }
            string sReqPath = WindowsHelper.GetWindowsBits() == WindowsHelper.WindowsBits.OS64Bits
                    ? @"SOFTWARE\Wow6432Node\KINGDEE\"
                    : @"SOFTWARE\KINGDEE\";
            GetInstallK3Type();

            // Keeps the AppID's current RemoteServerName so the installed-product branch can point
            // registration back to it afterwards; an empty value falls back to this machine's
            // name.
            string sDcOmCfg = RegistryHelper.GetLocalRegistryValue(Registry.ClassesRoot,
              "AppID\\{89D4849F-B945-425A-A991-BC7CAA9236AF}", "RemoteServerName").ToString();
            // VBR files come from a folder named after the EnumK3Version member for
            // ConfigVar.m_K3Version; a non-numeric version makes Convert.ToInt32 throw here,
            // outside the try block, straight to the caller.
            string sInstallpath = AppDomain.CurrentDomain.BaseDirectory
                + "VBR\\" + (EnumK3Version)Convert.ToInt32(ConfigVar.m_K3Version) + "\\";
            LogHelper.Debug("VBR版本：" + sInstallpath);


            if (sDcOmCfg.Equals(""))
            {
                sDcOmCfg = Environment.MachineName;
            }
            string sK3Path = RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine,
                sReqPath + "KDPRODUCT", "Path").ToString();//Path
            try
            {
                // No local product: register KdSvrmgr.VBR against sServerIp, create LicenseMgr,
                // then run clireg32 again with -u against the same server.
                if (CCheckHelper.CheckK3Exist() == false)
                {
                    if (!File.Exists(sClireg32Path))
                    {
                        File.Copy(AppDomain.CurrentDomain.BaseDirectory + "clireg32.exe", sClireg32Path);
                    }
                    WindowsHelper.RunCmd(sClireg32Path + " -q -d -nologo -s " + sServerIp +
                   " \"" + sInstallpath + "KdSvrmgr.VBR\"");
                    //的话，还要调用Lisence的方法。dll
                    LogHelper.Debug("第一个CMD：" + sClireg32Path + " -q -d -nologo -s " + sServerIp +
                   " \"" + sInstallpath + "KdSvrmgr.VBR\"");
                    // GetTypeFromProgID returns null for an unregistered ProgID, and
                    // CreateInstance then throws; that throw, or a failed remote activation, sends
                    // control to the catch block.
                    Activator.CreateInstance(Type.GetTypeFromProgID("KdSvrmgr.LicenseMgr"));
                    WindowsHelper.RunCmd(sClireg32Path + " -q -d -u -nologo -s " + sServerIp +
                    " \"" + sInstallpath + "KdSvrmgr.VBR\"");
                    LogHelper.Debug(sClireg32Path + " -q -d -u -nologo -s " + sServerIp +
                    " \"" + sInstallpath + "KdSvrmgr.VBR\"");
                }
                else
                {
                    // Local product present: remove the kdsvrmgr package with MtsSpIns.exe,
                    // register against sServerIp, and create LicenseMgr. Then add the package back
                    // and register against the saved sDcOmCfg, so the previous target is restored.
                    if (!File.Exists(sClireg32Path))
                    {
                        File.Copy(AppDomain.CurrentDomain.BaseDirectory + "clireg32.exe", sClireg32Path);
                    }
                    //删除原来的，写入新的
                    WindowsHelper.RunCmd("\"" + AppDomain.CurrentDomain.BaseDirectory + "MtsSpIns.exe\" DelOnePacket-kdsvrmgr");
                    WindowsHelper.RunCmd(sClireg32Path + " -q -d -nologo -s " + sServerIp +
                   " \"" + sInstallpath + "KdSvrmgr.VBR\"");
                    //的话，还要调用Lisence的方法。dll
                    Activator.CreateInstance(Type.GetTypeFromProgID("KdSvrmgr.LicenseMgr"));
                    WindowsHelper.RunCmd("\"" + AppDomain.CurrentDomain.BaseDirectory + "MtsSpIns.exe\" AddOnePackage-kdsvrmgr");
                    WindowsHelper.RunCmd(sClireg32Path + " -q -d -nologo -s " + sDcOmCfg +
                    " \"" + sInstallpath + "KdSvrmgr.VBR\"");
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("CCheckHelper->TestMidConnect", ex);
                // When the call fails and the product is installed, the package is re-added and
                // registration pointed back at sDcOmCfg. This step uses KdSvrmgr.VBR from the base
                // directory itself, not from the versioned VBR folder.
                if (CheckK3Exist())
                {
                    WindowsHelper.RunCmd("\"" + AppDomain.CurrentDomain.BaseDirectory + "MtsSpIns.exe\" AddOnePackage-kdsvrmgr");
                    WindowsHelper.RunCmd(sClireg32Path + " -q -d -nologo -s " + sDcOmCfg + " \"" + AppDomain.CurrentDomain.BaseDirectory + "KdSvrmgr.VBR\"");
                }
                return false;
            }
        }


        /// <summary>
        /// 检测Dvd路径
        /// </summary>
        /// <param name="sDvdPath"></param>
        /// <returns></returns>
        public static bool CheckK3DVD(string sDvdPath)
        {
            // The media counts as valid only when both setup.exe and Data1.cab exist under
            // KDPRODUCT; Path.Combine throws for a null sDvdPath.
            FileInfo fiSetupExe = new FileInfo(System.IO.Path.Combine(sDvdPath, @"KDPRODUCT\setup.exe"));
            FileInfo fiCabFile = new FileInfo(System.IO.Path.Combine(sDvdPath, @"KDPRODUCT\Data1.cab"));
            return fiSetupExe.Exists && fiCabFile.Exists;
        }

        public static bool CheckIsUnc(string sPath)
        {
            try
            {
                // The Uri constructor throws for relative or malformed text, which is reported as
                // false; e.g. \\host\share gives true, while a drive-letter path parses as a file
                // URI and gives false.
                Uri uri = new Uri(sPath);
                return uri.IsUnc;
            }
            catch (Exception)
            {
                return false;
            }
        }



        public static bool CheckWindows()
        {
            try
            {
                // The OS version string must appear in AssistConst.passWin; any failure while
                // getting or comparing it counts as unsupported.
                string strWin = CCommonHelper.GetWinVersionStr();
                return AssistConst.passWin.Contains(strWin);
            }
            catch (Exception ex)
            {
                LogHelper.Error("CheckWindows:" + ex);
                return false;
            }
        }

        public static bool CheckIpFormat(string sIpAddr)
        {
            try
            {
                IPAddress address;
                // IPAddress.TryParse accepts IPv4 and IPv6 text and returns false for null; it
                // also accepts short IPv4 forms, e.g. "1" parses as 0.0.0.1.
                if (IPAddress.TryParse(sIpAddr, out address))
                    return true;
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                LogHelper.Error("CCheckHelper->CheckIpFormat", ex);
                return false;
            }

        }


        public static bool CheckK3Version(string sDvdPath, EnumK3Version sK3Version)
        {
            // Only WISE_14_3 media can be confirmed, by finding its release-note page under
            // HELP\ReleaseNote; every other version returns false.
            if (sK3Version == EnumK3Version.WISE_14_3)
            {
                FileInfo fiIni = new FileInfo(System.IO.Path.Combine(sDvdPath, @"HELP\ReleaseNote\wellania K3WISE V14.3发版说明.htm"));
                return fiIni.Exists;
            }
            return false;
        }
        /// <summary>
        /// 检测DVD\OS_CHS路径
        /// </summary>
        /// <param name="sResPath"></param>
        /// <returns></returns>
        public static bool CheckK3Res(string sResPath)
        {
            // Both the .NET Framework 3.5 installer and the VBA setup must be present under OS_CHS
            // for the resource path to pass.
            FileInfo f1 = new FileInfo(System.IO.Path.Combine(sResPath, @"OS_CHS\DOTNETFX35\dotnetfx35.exe"));
            FileInfo f2 = new FileInfo(System.IO.Path.Combine(sResPath, @"OS_CHS\VBA\setup.exe"));
            if (!f1.Exists || !f2.Exists)
            {
                return false;
            }
            return true;

        }
        public static string GetDvdk3Version(string sPath)
        {
            try
            {
                string sFileVersion = FileVersionInfo.GetVersionInfo(System.IO.Path.Combine(sPath, @"KDPRODUCT\setup.exe")).ProductVersion;
                if (sFileVersion.Contains("14.3.0"))
                {
                    return Convert.ToInt32(EnumK3Version.WISE_14_3).ToString();
                }
                else if (sFileVersion.Contains("14.2.0"))
                {
                    return Convert.ToInt32(EnumK3Version.WISE_14_2).ToString();
                }
                else if (sFileVersion.Contains("14.1.0"))
                {
                    return Convert.ToInt32(EnumK3Version.WISE_14_1).ToString();
                }
                else if (sFileVersion.Contains("14.0.0"))
                {
                    return Convert.ToInt32(EnumK3Version.WISE_14_0).ToString();
                }
                else if (sFileVersion.Contains("13.1.0"))
                {
                    return Convert.ToInt32(EnumK3Version.WISE_13_1).ToString();
                }
                else if (sFileVersion.Contains("13.0.0"))
                {
                    return Convert.ToInt32(EnumK3Version.WISE_13_0).ToString();
                }
                else if (sFileVersion.Contains("15.0.0"))
                {
                    return Convert.ToInt32(EnumK3Version.WISE_15_0).ToString();
                }
                else
                {
                    // An unrecognized version falls back to WISE_14_3, and so does a read failure
                    // below, whether from a missing file or a null ProductVersion.
                    return Convert.ToInt32(EnumK3Version.WISE_14_3).ToString();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetDvdk3Version:" + ex);
                return Convert.ToInt32(EnumK3Version.WISE_14_3).ToString();
            }

        }

        public static bool CheckK3ResVersion(string sResPath, EnumK3Version sK3Version)
        {
            // Same test as CheckK3Version, except the release note sits directly under HELP in the
            // resource path.
            if (sK3Version == EnumK3Version.WISE_14_3)
            {
                FileInfo fiIni = new FileInfo(System.IO.Path.Combine(sResPath, @"HELP\wellania K3WISE V14.3发版说明.htm"));
                return fiIni.Exists;
            }
            return false;
        }

        /// <summary>
        /// 创建用户目录
        /// </summary>
        /// <param name="sPath"></param>
        /// <returns></returns>
        public static bool CheckDirectoryRight(string sPath)
        {
            try
            {
                // True means the directory already existed or was just created; an exception from
                // creation, such as denied access or an invalid path, gives false, so the check
                // can leave a new directory behind.
                if (Directory.Exists(sPath))
                {
                    return true;
                }
                else
                {
                    Directory.CreateDirectory(sPath);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }

        }

        public static bool CheckAntiVirus(out List<string> lRetMsg)
        {
            try
            {
                // Starts true and turns false on the first match; every match still adds its own
                // message to the list.
                bool retBool = true;
                List<string> lLRetMsg = new List<string>();
                Hashtable hsAntiVirus = new Hashtable();
                // Keys are process names to look for; values are the display names inserted into
                // the warning text.
                hsAntiVirus.Add("360Tray", "360安全卫士");
                hsAntiVirus.Add("QQPCTray", "腾讯管家");
                // Process.ProcessName carries no .exe extension, and List.Contains compares
                // exactly and case-sensitively, so the keys must match that form.
                List<string> lProcessName = Process.GetProcesses().Select(p => p.ProcessName).ToList();
                foreach (DictionaryEntry de in hsAntiVirus)
                {
                    if (lProcessName.Contains(de.Key.ToString()))
                    {
                        lLRetMsg.Add("请卸载或关闭" + de.Value + "，并关闭杀毒软件开机启动功能，再使用本软件！" + Environment.NewLine);
                        retBool = false;
                    }
                }
                lRetMsg = lLRetMsg;
                return retBool;
            }
            catch (Exception ex)
            {
                LogHelper.Error("WindowsHelper->CheckAntiVirus", ex);
                // On failure the out list is null rather than empty, so callers must test it
                // before reading.
                lRetMsg = null;
                return false;
            }

        }

        /// <summary>
        /// 方式1：使用System.Security.Cryptography.MD5CryptoServiceProvider类获取MD5码（对于小文件比较合适）
        /// </summary>
        /// <param name="path">文件的全路径名</param>
        /// <returns></returns>
        public static string getMD5ByMD5CryptoService(string path)
        {
            if (!File.Exists(path))
            {
                throw new ArgumentException(String.Format("<{0}>, 不存在", path));
            }

            // The whole stream is hashed in one ComputeHash call; the result is uppercase hex with
            // dashes removed, 32 characters for MD5's 16 bytes.
            FileStream get_file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            MD5CryptoServiceProvider get_md5 = new MD5CryptoServiceProvider();
            string hash = BitConverter.ToString(get_md5.ComputeHash(get_file)).Replace("-", "");
            get_md5.Clear();
            get_file.Close();
            return hash;
        }

        /// <summary>
        /// 方式2：使用System.Security.Cryptography.HashAlgorithm类获取MD5码（对于大文件比较合适 ）
        /// </summary>
        /// <param name="path">文件的全路径名</param>
        /// <returns></returns>
        public static string getMD5ByHashAlgorithm(string path)
        {
            if (!File.Exists(path))
            {
                throw new ArgumentException(String.Format("<{0}>, 不存在", path));
            }

            // Data is fed to the hash in 16 KB blocks, so memory use stays fixed whatever the file
            // size.
            int bufferSize = 1024 * 16;//自定义缓冲区大小16K  
            byte[] buffer = new byte[bufferSize];
            Stream inputStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            HashAlgorithm hashAlgorithm = new MD5CryptoServiceProvider();
            int readLength = 0;//每次读取长度  
            var output = new byte[bufferSize];
            while ((readLength = inputStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                //计算MD5  
                hashAlgorithm.TransformBlock(buffer, 0, readLength, output, 0);
            }
            //完成最后计算，必须调用(由于上一部循环已经完成所有运算，所以调用此方法时后面的两个参数都为0)  
            hashAlgorithm.TransformFinalBlock(buffer, 0, 0);
            // Hash is only available after TransformFinalBlock; the output format matches
            // getMD5ByMD5CryptoService, so both methods give the same string for the same file.
            string md5 = BitConverter.ToString(hashAlgorithm.Hash);
            hashAlgorithm.Clear();
            inputStream.Close();

            md5 = md5.Replace("-", "");
            return md5;
        }
    }
}
