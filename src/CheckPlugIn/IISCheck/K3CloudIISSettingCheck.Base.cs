/*
 * Checks and repairs two IIS-related settings on the machine that the tool is set to check.
 * TrustDomainDetector looks up the configured machine name in the current user's Internet Settings
 * ZoneMap, under Ranges when the name is an IPv4 address and under Domains otherwise. It calls the
 * name trusted when the matching entry maps "http" or "*" to zone 2, the Trusted sites zone, and
 * its Repair writes such an entry. WebServiceExtensionDetector reads the IIS
 * WebSvcExtRestrictionList and records where the ASP and ASP.NET v2.0.50727 entries are and
 * whether they are enabled. Its Repair relies on that state, so Check must run first on the same
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.Management;
using System.Security.Principal;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace K3CloudAssistant.Common.CheckPlugIn.IISCheck
{
    /// <summary>
    /// Check only reads the registry, and Repair writes a new entry without reading Check's result,
    /// so either can run alone.
    /// </summary>
    public class TrustDomainDetector : AbstractDetector
    {
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult value = new WorkResult();

            try
            {
                // An IP address is looked up both as a range and as a domain key, because either
                // kind of ZoneMap entry can hold it; a host name is looked up only under Domains.
                string machineName = ConfigInfo.MachineName;
                bool isTrusted = false;
                if (IsIPAddress(machineName))
                {
                    m_ipAddress = machineName;

                    isTrusted = IsIPTrusted(this.m_ipAddress) || IsDnsNameTrusted(this.m_ipAddress);
                }
                else
                {
                    m_dnsName = machineName;

                    isTrusted = IsDnsNameTrusted(m_dnsName);
                }
                if (isTrusted)
                {
                    value.Message.Add(string.Format(ResManager.LoadKDString("[{0}]是本机的可信站点。", "013004050841", SubSystemType.Tools), machineName));
                    // The repair mode set here is what lets the framework offer an automatic
                    // Repair only when the name was not found trusted.
                    base.m_repairMode = enu_RepairMode.None;
                }
                else
                {
                    value.Message.Add(string.Format(ResManager.LoadKDString("[{0}]不是本机的可信站点。", "013004050842", SubSystemType.Tools), machineName));
                    base.m_repairMode = enu_RepairMode.Auto;
                }
                value.IsSuccessful = isTrusted;
                // WorkStatus means the check itself ran; IsSuccessful carries the outcome, so an
                // untrusted name still reports WorkStatus true.
                value.WorkStatus = true;
            }
            catch (Exception e)
            {
                value.Message.Add(ResManager.LoadKDString("检测信任站点失败。", "013004050843", SubSystemType.Tools));
                value.ErrorMessage = e.Message;
                value.WorkStatus = false;
            }
            return value;
        }

        /// <summary>
        /// The subkey name must equal dnsName ignoring case; a key for a parent domain does not
        /// count. The first matching key decides the result and the loop stops there. Missing
        /// "http" or "*" values default to 0, so a key with neither value returns false. When the
        /// Domains key is absent, the result is false.
        /// </summary>
        private bool IsDnsNameTrusted(string dnsName)
        {
            bool flag = false;
            RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\ZoneMap\\Domains");
            if (registryKey != null)
            {
                string[] subKeys = registryKey.GetSubKeyNames();
                RegistryKey registryKey2 = null;
                for (int i = 0; i < subKeys.Length; i++)
                {
                    string text = subKeys[i];
                    if (string.Compare(text, dnsName, true) == 0)
                    {
                        registryKey2 = registryKey.OpenSubKey(text);
                        if (Convert.ToInt32(registryKey2.GetValue("http", 0)) != 2 && Convert.ToInt32(registryKey2.GetValue("*", 0)) != 2)
                        {
                            break;
                        }
                        flag = true;
                        break;
                    }
                }
                registryKey.Close();
                registryKey = null;
            }
            return flag;
        }

        private bool IsIPAddress(string ipAddress)
        {
            return new Regex("^((2[0-4]\\d|25[0-5]|[01]?\\d\\d?)\\.){3}(2[0-4]\\d|25[0-5]|[01]?\\d\\d?)$", RegexOptions.Compiled).Match(ipAddress).Success;
        }

        /// <summary>
        /// Each Ranges subkey is opened, and its ":Range" value must equal ipAddress exactly as a
        /// string; subnets or wildcard ranges are not interpreted. As with domains, the first match
        /// decides, and a value of 2 for "http" or "*" makes it trusted.
        /// </summary>
        private bool IsIPTrusted(string ipAddress)
        {
            bool flag = false;
            RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\ZoneMap\\Ranges");
            if (registryKey != null)
            {
                string[] subKeys = registryKey.GetSubKeyNames();
                RegistryKey registryKey2 = null;
                for (int i = 0; i < subKeys.Length; i++)
                {
                    string text = subKeys[i];
                    registryKey2 = registryKey.OpenSubKey(text);
                    if (registryKey2.GetValue(":Range", "").ToString() == ipAddress)
                    {
                        if (Convert.ToInt32(registryKey2.GetValue("http", 0)) != 2 && Convert.ToInt32(registryKey2.GetValue("*", 0)) != 2)
                        {
                            break;
                        }
                        flag = true;
                        break;
                    }
                }
                registryKey.Close();
                registryKey = null;
            }
            return flag;
        }

        public override WorkResult Repair(string sName)
        {
            WorkResult value = new WorkResult();
            
            try
            {
                RegistryKey registryKey = null, registryKey3 = null;
                string machineName = ConfigInfo.MachineName;
                if (IsIPAddress(machineName))
                {
                    // Range subkeys need unique names, so the loop picks the first free "RangeN":
                    // with Range1 and Range2 present, num goes 2, 3 and the new key is Range3.
                    registryKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\ZoneMap\\Ranges", true);
                    List<string> list = new List<string>(registryKey.GetSubKeyNames());
                    string text = "Range1";
                    int num = 1;
                    if (list.Count > 0)
                    {
                        while (list.Contains(text))
                        {
                            num++;
                            text = "Range" + num;
                        }
                    }

                    // For a range, the address goes in the ":Range" value, and "http" set to 2
                    // puts it in the Trusted sites zone, matching what IsIPTrusted looks for.
                    using (var sub = registryKey3 = registryKey.CreateSubKey(text))
                    {
                        if (registryKey3 != null)
                        {
                            registryKey3.SetValue(":Range", machineName, RegistryValueKind.String);
                            registryKey3.SetValue("http", 2, RegistryValueKind.DWord);
                        }
                    }
                }
                else
                {
                    registryKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\ZoneMap\\Domains", true);
                    // CreateSubKey opens the key if it already exists, so repairing an existing
                    // but untrusted domain entry overwrites its "http" value instead of adding a
                    // duplicate.
                    using (var sub = registryKey3 = registryKey.CreateSubKey(machineName))
                    {
                        if (registryKey3 != null)
                        {
                            registryKey3.SetValue("http", 2, RegistryValueKind.DWord);
                        }
                    }
                }
                if (registryKey != null)
                {
                    registryKey.Close();
                    registryKey = null;
                }
                value.Message.Add(string.Format(ResManager.LoadKDString("对本机添加可信站点[{0}]成功。", "013004050844", SubSystemType.Tools), machineName));
                value.WorkStatus = true;
            }
            catch (Exception e)
            {
                value.Message.Add(ResManager.LoadKDString("设置信任站点失败。", "013004050845", SubSystemType.Tools));
                value.ErrorMessage = e.Message;
                value.WorkStatus = false;
            }
            return value;
        }
        
        private string m_dnsName = "";

        private string m_ipAddress = "";
    }

    /// <summary>
    /// Check stores the IIS root entry, the list positions and the status characters of the ASP and
    /// ASP.NET entries in fields. Repair edits that same stored entry at those positions, so the
    /// fields link the two calls.
    /// </summary>
    public class WebServiceExtensionDetector : AbstractDetector
    {
        /// <summary>
        /// Position of the asp.dll entry in WebSvcExtRestrictionList, used by Repair to rewrite
        /// that entry in place.
        /// </summary>
        private int m_idxASP;

        private int m_idxASPNETV1;

        /// <summary>
        /// Position of the ASP.NET v2.0.50727 entry in the same list.
        /// </summary>
        private int m_idxASPNETV2;

        private DirectoryEntry m_iisRoot;

        private string m_strAspNetPathV1;

        private string m_strAspNetPathV2;

        /// <summary>
        /// Each status field holds the first character of its list entry: empty means no entry was
        /// found, and "0" is treated as disabled.
        /// </summary>
        private string m_strAspNetStatusV1;

        private string m_strAspNetStatusV2;

        private string m_strAspPath;

        private string m_strAspStatus;

        private DetectorClass dc;

        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult value = new WorkResult();

            // When deteClass is empty, dc keeps its value from an earlier call, which is null on a
            // new instance.
            if (deteClass.Count > 0)
            {
                dc = deteClass[0];
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                {
                    dc = DetectorClass.Local;
                }
            }

            try
            {
                if (!IISHelper.IsIISInstalled(dc))
                {
                    value.Message.Add(ResManager.LoadKDString("检测的目标机器中没有安装IIS，请先手工安装后再进行Web服务扩展的检测。", "013004050846", SubSystemType.Tools));
                    base.m_repairMode = enu_RepairMode.Manual;
                }
                else
                {
                    if (!SystemInfoHelper.IsDotNetFxInstalled(FrameworkVersion.Fx20, dc))
                    {
                        value.Message.Add(ResManager.LoadKDString("没有安装Microsoft .NET Framework v2.0.50727，请先手工安装后再进行Web服务扩展的检测。", "013004050891", SubSystemType.Tools));
                    }
                    // At this point the only message that can have been added is the missing .NET
                    // 2.0 one, so the check stops early and asks for manual setup.
                    if (value.Message.Count > 0)
                    {
                        base.m_repairMode = enu_RepairMode.Manual;
                        value.IsSuccessful = false;
                        return value;
                    }
                    string text = ResManager.LoadKDString("Web服务扩展中没有 [{0}]，需要添加。", "013004050889", SubSystemType.Tools);
                    string text2 = ResManager.LoadKDString("Web服务扩展中 [{0}] 被禁止，需要启用。", "013004050890", SubSystemType.Tools);
                    // The fields are cleared on every run so that entries found by an earlier
                    // Check cannot leak into this one.
                    this.m_strAspPath = "";
                    this.m_strAspStatus = "";
                    this.m_strAspNetPathV1 = "";
                    this.m_strAspNetStatusV1 = "";
                    this.m_strAspNetPathV2 = "";
                    this.m_strAspNetStatusV2 = "";
                    System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                    System.Text.StringBuilder stringBuilder2 = new System.Text.StringBuilder();
                    this.m_iisRoot = IISHelper.GetIISRootFolder(dc);
                    // An IIS root of null leaves an empty array rather than null, so the loop
                    // finds nothing and both extensions are reported as missing.
                    object[] array = new object[0];
                    if (this.m_iisRoot != null)
                    {
                        array = (object[])this.m_iisRoot.Properties["WebSvcExtRestrictionList"].Value;
                    }
                    if (array != null)
                    {
                        for (int i = 0; i < array.Length; i++)
                        {
                            string text3 = array[i].ToString();
                            // An entry is matched by file name anywhere after its first character.
                            // When several entries match, the last one wins and its index is what
                            // Repair edits.
                            if (text3.IndexOf("asp.dll") > 0)
                            {
                                this.m_idxASP = i;
                                this.m_strAspPath = text3;
                                m_strAspStatus = text3.Substring(0, 1);
                            }
                            else if (text3.IndexOf("v2.0.50727") > 0 && text3.IndexOf("aspnet_isapi.dll") > 0)
                            {
                                this.m_idxASPNETV2 = i;
                                this.m_strAspNetPathV2 = text3;
                                this.m_strAspNetStatusV2 = text3.Substring(0, 1);
                            }
                        }
                        // Missing entries go into the first builder and disabled ones into the
                        // second. Each name ends with ", ", which is trimmed before formatting, so
                        // with both missing the message lists "Active Server Pages, ASP.NET
                        // v2.0.50727".
                        if (this.m_strAspStatus.Length == 0)
                        {
                            stringBuilder.Append("Active Server Pages, ");
                        }
                        else if (this.m_strAspStatus == "0")
                        {
                            stringBuilder2.Append("Active Server Pages, ");
                        }
                        if (this.m_strAspNetStatusV2.Length == 0)
                        {
                            stringBuilder.Append("ASP.NET v2.0.50727, ");
                        }
                        else if (m_strAspNetStatusV2 == "0")
                        {
                            stringBuilder2.Append("ASP.NET v2.0.50727, ");
                        }
                        if (stringBuilder.Length > 0)
                        {
                            value.Message.Add(string.Format(text, stringBuilder.Remove(stringBuilder.Length - 2, 2).ToString()));
                        }
                        if (stringBuilder2.Length > 0)
                        {
                            value.Message.Add(string.Format(text2, stringBuilder2.Remove(stringBuilder2.Length - 2, 2).ToString()));
                        }
                        if (value.Message.Count > 0)
                        {
                            value.IsSuccessful = false;
                            base.m_repairMode = enu_RepairMode.Auto;
                        }
                        else
                        {
                            value.IsSuccessful = true;
                            base.m_repairMode = enu_RepairMode.None;
                            value.Message.Add(ResManager.LoadKDString("Web服务扩展设置正常。", "013004050851", SubSystemType.Tools));
                        }
                    }
                    else
                    {
                        // A null property value means the server has no restriction list at all;
                        // repair mode None keeps Repair from trying to add to it.
                        value.IsSuccessful = false;
                        value.Message.Add(ResManager.LoadKDString("目标机器中没有Web服务扩展。", "013004050852", SubSystemType.Tools));
                        base.m_repairMode = enu_RepairMode.None;
                    }
                }
                value.WorkStatus = true;
            }
            catch(Exception e)
            {
                value.WorkStatus = false;
                value.ErrorMessage = e.Message;
                value.Message.Add(ResManager.LoadKDString("检测Web服务扩展的设置失败。", "013004050853", SubSystemType.Tools));
                // Reading IIS on a remote target can fail across domains, so that case adds a hint
                // and switches to manual repair.
                if (!ConfigInfo.IsLocalHost)
                {
                    value.Message.Add(ResManager.LoadKDString("可能原因：本机和检测的目标机器没有登录到同一域中。", "013004051777", SubSystemType.Tools));
                    m_repairMode = enu_RepairMode.Manual;
                }
            }
            return value;
        }

        /// <summary>
        /// Runs cmdLine in a hidden cmd.exe with redirected input and output. The trailing "exit"
        /// ends the shell, so ReadToEnd returns once it closes, giving the full console output as
        /// one string.
        /// </summary>
        private string ExecutCommand(string cmdLine)
        {
            ProcessStartInfo myProTool = new ProcessStartInfo("cmd.exe");
            myProTool.CreateNoWindow = true;
            myProTool.RedirectStandardInput = true;
            myProTool.RedirectStandardOutput = true;
            myProTool.UseShellExecute = false;

            Process mySonProcess = new Process();
            mySonProcess.StartInfo = myProTool;

            mySonProcess.Start();
            mySonProcess.StandardInput.WriteLine(cmdLine);
            mySonProcess.StandardInput.WriteLine("exit");
            string myOut = mySonProcess.StandardOutput.ReadToEnd();

            mySonProcess.Close();
            return myOut;
        }

        public override WorkResult Repair(string sName)
        {
            WorkResult value = new WorkResult();

            try
            {
                // A null root means Check did not run or found no IIS root, so Repair returns a
                // result with no messages.
                if (this.m_iisRoot == null)
                {
                    return value;
                }
                string text = "";
                if (ConfigInfo.IsLocalHost)
                {
                    text = Environment.GetEnvironmentVariable("windir");
                }
                else
                {
                    // The system root is needed to build the DLL paths of the new list entries,
                    // and it comes from the registry when the target is not the local host.
                    text = RegistryHelper.GetRemoteRegistryValue(RegistryHive.LocalMachine, "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "SystemRoot", RegistryValueKind.String, DetectorClass.Local).ToString();
                }
                text = text.ToUpper();
                if (m_strAspStatus.Length == 0)
                {
                    // A new entry is written as "1,<path>,0,<group>,<description>"; the leading
                    // "1" makes it enabled under the same rule Check uses.
                    m_iisRoot.Properties["WebSvcExtRestrictionList"].Add($"1,{text}\\system32\\inetsrv\\asp.dll,0,ASP,Active Server Pages");
                }
                else if (m_strAspStatus == "0")
                {
                    // An existing disabled entry keeps everything after its first character, which
                    // is changed from "0" to "1", so "0,C:\\...\\asp.dll,..." becomes
                    // "1,C:\\...\\asp.dll,...".
                    m_iisRoot.Properties["WebSvcExtRestrictionList"][m_idxASP] = "1" + m_strAspPath.Remove(0, 1);
                }
                if (m_strAspNetStatusV2.Length == 0)
                {
                    m_iisRoot.Properties["WebSvcExtRestrictionList"].Add($"1,{text}\\Microsoft.NET\\Framework\\v2.0.50727\\aspnet_isapi.dll,0,ASP.NET v2.0.50727,ASP.NET v2.0.50727");
                }
                else if (m_strAspNetStatusV2 == "0")
                {
                    m_iisRoot.Properties["WebSvcExtRestrictionList"][m_idxASPNETV2] = "1" + m_strAspNetPathV2.Remove(0, 1);
                }

                // SetInfo writes the changed property list to the IIS metabase, and CommitChanges
                // flushes the DirectoryEntry cache.
                m_iisRoot.Invoke("SetInfo");
                m_iisRoot.CommitChanges();
                
                value.Message.Add(ResManager.LoadKDString("已成功修复Web服务扩展中的设置。", "013004050854", SubSystemType.Tools));
                value.IsSuccessful = true;
                value.WorkStatus = true;
            }
            catch (Exception e)
            {
                value.Message.Add(ResManager.LoadKDString("Web服务扩展设置修复失败。", "013004050855", SubSystemType.Tools));
                value.ErrorMessage = e.Message;
                value.WorkStatus = false;
            }
            return value;
        }
    }
}
