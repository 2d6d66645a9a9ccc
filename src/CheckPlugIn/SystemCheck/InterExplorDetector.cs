/*
 * Lists the browsers registered on the target machine and names its default one. Check first reads
 * the default browser command through RegistryHelper.GetDefaultIEConfig, and an empty answer ends
 * the check as failed. It then enumerates the subkeys of software\Clients\StartMenuInternet under
 * HKEY_LOCAL_MACHINE through WMI's StdRegProv, reads each subkey's default value and adds a
 * message for five known browser names. Finally it cuts the executable name from the default
 * command and matches it. An Internet Explorer below major version 7 fails the check with Manual
 * repair. Repair returns null.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Management;

namespace K3CloudAssistant.Common.CheckPlugIn.SystemCheck
{
    /// <summary>
    /// 检测浏览器类型，及默认浏览器的修复
    /// </summary>
    public class InterExplorDetector:AbstractDetector
    {
        /// <summary>
        /// 浏览器类型检测
        /// </summary>
        /// <param name="deteClass">检测类方法</param>
        /// <param name="sName"></param>
        /// <returns></returns>
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult Wr = new WorkResult();
            // Local is the fallback when deteClass is empty.
            DetectorClass dc = DetectorClass.Local;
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
                // The string is expected to hold a path ending in ".exe". The file name is cut out
                // of it near the end of the method.
                string str = RegistryHelper.GetDefaultIEConfig(dc);
                if (string.IsNullOrEmpty(str))
                {
                    Wr.Message.Add("未安装任何浏览器。");
                    m_repairMode = enu_RepairMode.Manual;
                    Wr.IsSuccessful = false;
                    Wr.WorkStatus = true;
                    return Wr;
                }
                // 查询已安装的浏览器信息
                string keyName = @"software\Clients\StartMenuInternet";
                OptionConfig opConfig = ConfigInfo.GetOptionConfig(dc);
                // 建立本机或者远程的连接
                ConnectionOptions conn = new ConnectionOptions() { Username = opConfig.UserName, Password = opConfig.Password };
                ManagementScope scope = null;
                if (opConfig.IsLocalHost)
                {
                    scope = new ManagementScope(@"\\localhost\root\default");
                }
                else
                {
                    scope = new ManagementScope(@"\\" + opConfig.MachineName + @"\root\default", conn);
                }

                // Casting the StdRegProv class to ManagementObject lets its EnumKey method be
                // called with the parameter object built below.
                ManagementClass mc = new ManagementClass(scope, new ManagementPath("StdRegProv"), null);
                ManagementObject obj = (ManagementObject)mc;

                // This is the WMI registry constant for HKEY_LOCAL_MACHINE, passed as hDefKey.
                uint HKLM = 0x80000002;
                ManagementBaseObject inParameters = obj.GetMethodParameters("EnumKey");
                inParameters["hDefKey"] = HKLM;
                inParameters["sSubKeyName"] = keyName;
                ManagementBaseObject outParameters = obj.InvokeMethod("EnumKey", inParameters, null);
                // sNames holds the subkey names. When it comes back null, the else branch reports
                // that no browser is installed.
                string[] vs = outParameters["sNames"] as string[];
                string tipFormat = "目标机器已安装{0}浏览器";
                string tipFormat2 = "目标机器默认设置{0}浏览器";
                if (vs != null)
                {
                    foreach (string s in vs)
                    {
                        string typeExe = "";
                        if (opConfig.IsLocalHost)
                        {
                            // An empty value name reads the key's default value, which is the
                            // display name matched by the switch.
                            typeExe = RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine, string.Format("{0}\\{1}", keyName, s), "").ToString(); // 浏览器类型
                        }
                        else
                        {
                            typeExe = RegistryHelper.GetRemoteRegistryValue(RegistryHive.LocalMachine, string.Format("{0}\\{1}", keyName, s), "", RegistryValueKind.String, dc).ToString(); // 浏览器类型
                        }
                        // Names outside these five cases add no message and do not affect the
                        // result.
                        switch (typeExe)
                        {
                            case "Mozilla Firefox":
                                Wr.Message.Add(string.Format(tipFormat, "火狐"));
                                break;
                            case "Internet Explorer":
                                Wr.Message.Add(string.Format(tipFormat, "IE"));
                                break;
                            case "360SE Browser":
                                Wr.Message.Add(string.Format(tipFormat, "360"));
                                break;
                            case "Google Chrome":
                                Wr.Message.Add(string.Format(tipFormat, "谷歌"));
                                break;
                            case "Maxthon":
                                Wr.Message.Add(string.Format(tipFormat, "傲游"));
                                break;

                        }
                    }
                    Wr.IsSuccessful = true;
                    m_repairMode = enu_RepairMode.None;
                    // For "C:\Program Files\Internet Explorer\iexplore.exe", nPos points just past
                    // the last backslash and nExeLen counts the characters up to ".exe", so
                    // Substring yields "iexplore". Without ".exe" nExeLen is negative, and the
                    // resulting exception is reported by the catch.
                    int nPos = str.LastIndexOf("\\") + 1;
                    int nExeLen = str.ToLower().LastIndexOf(".exe") - nPos;
                    //截取文件名称
                    str = str.Substring(nPos, nExeLen);

                    if (str.ToLower() == "iexplore")
                    {
                        // Only the first character of the version string is parsed as the major
                        // version. For example, a version beginning "6" gives 6 and fails the
                        // check. The version is read with DetectorClass.Local.
                        if (System.Convert.ToInt32(RegistryHelper.GetDefaultIEVersion(DetectorClass.Local).Substring(0, 1)) < 7)
                        {
                            Wr.Message.Add("IE浏览器低于7.0版本，请安装7.0以上版本。");
                            Wr.IsSuccessful = false;
                            m_repairMode = enu_RepairMode.Manual;
                        }
                        else
                        {
                            Wr.Message.Add(string.Format(tipFormat2, "IE"));
                        }
                    }
                    else if (str.ToLower() == "firefox")
                    {
                        Wr.Message.Add(string.Format(tipFormat2, "火狐"));
                    }
                    else if (str.ToLower() == "360se")
                    { 
                        Wr.Message.Add(string.Format(tipFormat2, "360"));
                    }
                    else if (str.ToLower() == "chrome")
                    {
                        Wr.Message.Add(string.Format(tipFormat2, "谷歌"));
                    }
                    else if (str.ToLower() == "maxthon")
                    {
                        Wr.Message.Add(string.Format(tipFormat2, "傲游"));
                    }
                }
                else
                {
                    Wr.Message.Add("目标机器未安装任何浏览器。");
                    m_repairMode = enu_RepairMode.Manual;
                    Wr.IsSuccessful = false;
                    Wr.WorkStatus = true;
                    return Wr;
                }
            }
            catch (Exception ex)
            {
                // WorkStatus stays true on an exception here. Only IsSuccessful, Manual repair and
                // ErrorMessage mark the failure.
                Wr.Message.Add("目标机器所安装的浏览器及默认浏览器检测异常");
                m_repairMode = enu_RepairMode.Manual;
                Wr.IsSuccessful = false;
                Wr.WorkStatus = true;
                Wr.ErrorMessage = ex.Message;
                return Wr;
            }
            Wr.WorkStatus = true;
            return Wr;
        }
        /// <summary>
        /// 默认浏览器注册表修正
        /// </summary>
        /// <param name="sName"></param>
        /// <returns></returns>
        public override WorkResult Repair(string sName)
        {
            return null;
        }
    }
}
