/*
 * Checks that the NETWORK SERVICE account has full control over the .NET Framework 2.0 Temporary
 * ASP.NET Files directory on the target, and grants it on request. Check walks a chain of
 * preconditions in order: registry reachability, .NET 2.0 installed, an NTFS drive, an OS version
 * of at least 5.2 and an existing directory. Only the final permission test can set repair mode
 * Auto. The directory path built on the way is kept in m_dotnetTempPath, and Repair passes it to
 * SetDirectoryPermision, so Repair depends on a Check that reached the path step.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace K3CloudAssistant.Common.CheckPlugIn.IISCheck
{
    /// <summary>
    /// ASP.NET的临时目录的权限检查
    /// </summary>
    public class AspNetTempDirPermisionDetector : AbstractDetector
    {
        // Fields
        private DetectorClass dc;
        /// <summary>
        /// Empty until Check builds the temporary directory path, and Repair uses whatever value it
        /// holds at that time.
        /// </summary>
        private string m_dotnetTempPath = "";


        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult result = new WorkResult();
            if (deteClass.Count > 0)
            {
                // The first detector class picks the target, and a local-host config maps it to
                // DetectorClass.Local.
                this.dc = deteClass[0];
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                {
                    this.dc = DetectorClass.Local;
                }
            }
            try
            {
                //V1.0.2.0112 远程32位机器无法获取远程机器的64位注册表信息
                if (WindowsHelper.GetWindowsBits() != WindowsHelper.WindowsBits.OS64Bits && RegistryHelper.Is64BitSystem(dc) && dc != DetectorClass.Local)
                {
                    // Reached only for a remote target that is a 64-bit system while the local
                    // side does not report 64 bits. The check stops with repair mode Manual and
                    // WorkStatus true, without reading the registry.
                    result.IsSuccessful = false;
                    result.Message.Add("32位工具无法获取远程64位系统的注册表信息，检测失败");
                    base.m_repairMode = enu_RepairMode.Manual;
                    result.WorkStatus = true;
                    return result;
                }
                if (SystemInfoHelper.IsDotNetFxInstalled(FrameworkVersion.Fx20, this.dc))
                {
                    // V1.0.2.0120 修改 全部替换为GetDotnetFrameworkPath
                    string dotnetFxPath = SystemInfoHelper.GetDotnetFrameworkPath(dc);
                    // The first two characters of the framework path are taken as the drive. For
                    // example, C:\Windows\Microsoft.NET\Framework\ gives C:, whose file system is
                    // then queried on the target.
                    string logicalDiskFileSystem = SystemInfoHelper.GetLogicalDiskFileSystem(dotnetFxPath.Substring(0, 2), dc);

                    // Only an NTFS drive leads to the permission test. Any other file system ends
                    // with repair mode None.
                    if (logicalDiskFileSystem.ToUpper() == "NTFS")
                    {
                        string str3 = "";
                        if (this.dc == DetectorClass.Local)
                        {
                            // CurrentVersion is read from the local registry, or through the
                            // remote registry for other targets, and converted to text.
                            str3 = RegistryHelper.GetLocalRegistryValue(Microsoft.Win32.Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentVersion").ToString();
                        }
                        else
                        {
                            str3 = RegistryHelper.GetRemoteRegistryValue(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentVersion", Microsoft.Win32.RegistryValueKind.String, this.dc).ToString();
                        }
                        if (str3.Length > 0)
                        {
                            // The version text is parsed as a double using the current culture.
                            // For example, 6.1 passes and 5.1 does not. Text that does not parse
                            // throws into the catch below.
                            if (double.Parse(str3) >= 5.2)
                            {
                                // v2.0.50727 is appended straight onto the framework path, so the
                                // path is only valid if that path ends with a separator. For
                                // example, C:\Windows\Microsoft.NET\Framework\ gives
                                // C:\Windows\Microsoft.NET\Framework\v2.0.50727\Temporary ASP.NET
                                // Files.
                                this.m_dotnetTempPath = dotnetFxPath + @"v2.0.50727\Temporary ASP.NET Files";
                                if (SystemInfoHelper.IsDirectoryExists(this.m_dotnetTempPath, this.dc))
                                {
                                    // A missing full-control grant is the only case here that
                                    // offers Auto repair. A missing directory needs manual action.
                                    if (SystemInfoHelper.CheckDirectoryPermision("NETWORK SERVICE", AccessPrivileges.FullControl, this.m_dotnetTempPath, this.dc))
                                    {
                                        result.Message.Add(ResManager.LoadKDString("[NETWORK SERVICE]用户对.NET Framework的临时目录有完全控制权限。", "013004050773", SubSystemType.Tools));
                                        result.IsSuccessful = true;
                                        base.m_repairMode = enu_RepairMode.None;
                                    }
                                    else
                                    {
                                        result.Message.Add(ResManager.LoadKDString("[NETWORK SERVICE]用户对.NET Framework的临时目录无完全控制权限。", "013004050779", SubSystemType.Tools));
                                        result.IsSuccessful = false;
                                        base.m_repairMode = enu_RepairMode.Auto;
                                    }
                                }
                                else
                                {
                                    result.Message.Add(string.Format(ResManager.LoadKDString("目录[{0}]不存在。", "013004050780", SubSystemType.Tools), this.m_dotnetTempPath));
                                    base.m_repairMode = enu_RepairMode.Manual;
                                    result.IsSuccessful = false;
                                }
                            }
                            else
                            {
                                // On versions below 5.2 no NETWORK SERVICE account is expected, so
                                // the result fails without any repair being offered.
                                result.Message.Add(ResManager.LoadKDString("操作系统版本低于Windows Server 2003，无[NETWORK SERVICE]用户。", "013004050781", SubSystemType.Tools));
                                base.m_repairMode = enu_RepairMode.None;
                                result.IsSuccessful = false;
                            }
                        }
                        else
                        {
                            result.Message.Add(ResManager.LoadKDString("无法获取操作系统版本", "013004050781", SubSystemType.Tools));
                            base.m_repairMode = enu_RepairMode.None;
                            result.IsSuccessful = false;
                        }
                    }
                    else
                    {
                        result.Message.Add(ResManager.LoadKDString("Microsoft .NET Framework所在磁盘格式为FAT32，无需设置目录权限。", "013004050782", SubSystemType.Tools));
                        base.m_repairMode = enu_RepairMode.None;
                        result.IsSuccessful = false;
                    }
                }
                else
                {
                    result.Message.Add(ResManager.LoadKDString("没有安装Microsoft .NET Framework v2.0.50727，请先手工安装后再检测.NET Framework的临时目录的权限。", "013004050783", SubSystemType.Tools));
                    base.m_repairMode = enu_RepairMode.None;
                    // Without .NET 2.0 installed, this check reports success with no repair and
                    // only a message telling the user to install it.
                    result.IsSuccessful = true;
                }
                // WorkStatus is true for every branch above that finishes without an exception.
                result.WorkStatus = true;
            }
            catch (Exception exception)
            {
                result.Message.Add(ResManager.LoadKDString("检测ASP.NET临时目录权限失败。", "013004050784", SubSystemType.Tools));
                result.ErrorMessage = exception.Message;
                result.IsSuccessful = false;
                result.WorkStatus = false;
            }
            return result;
        }

        public override WorkResult Repair(string sName)
        {
            WorkResult result = new WorkResult();
            try
            {
                // Grants full control on the path from the last Check. The helper's boolean
                // decides IsSuccessful, and WorkStatus is true whenever nothing throws.
                if (SystemInfoHelper.SetDirectoryPermision("NETWORK SERVICE", AccessPrivileges.FullControl, this.m_dotnetTempPath, this.dc))
                {
                    result.Message.Add(ResManager.LoadKDString("已成功设置[NETWORK SERVICE]用户对.Net Framework的临时目录完全控制权限。", "013004050785", SubSystemType.Tools));
                    result.IsSuccessful = true;
                }
                else
                {
                    result.Message.Add(ResManager.LoadKDString("设置[NETWORK SERVICE]用户对.Net Framework的临时目录的权限失败。", "013004050786", SubSystemType.Tools));
                    result.IsSuccessful = false;
                }
                result.WorkStatus = true;
            }
            catch (Exception exception)
            {
                result.Message.Add(ResManager.LoadKDString("设置.Net Framework的临时目录的权限失败。", "013004050787", SubSystemType.Tools));
                result.ErrorMessage = exception.Message;
                result.IsSuccessful = false;
                result.WorkStatus = false;
            }
            return result;
        }
    }
}
