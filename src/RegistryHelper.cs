/*
 * Reads and writes registry values on this machine or on a configured remote machine, and the
 * DetectorClass argument chooses which. Local reads go through RegistryExtensions.OpenBaseKey,
 * using the view that matches WindowsHelper's OS bitness. Every other class goes through the WMI
 * StdRegProv class in root\default, using the machine name and credentials returned by
 * ConfigInfo.GetOptionConfig. Most public getters are thin wrappers that choose a hive, a subkey
 * and a value name and then call GetLocalRegistryValue or GetRemoteRegistryValue. Those two
 * readers return "" for a missing key or value, so the wrappers can call ToString directly.
 * GetHostTrustPint and SetHostTrustPint check for, and write, a Range entry under the current
 * user's ZoneMap Ranges key.
 */
using Microsoft.Win32;
using System;
using System.Management;
using System.Windows.Forms;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// 注册表数据获取Helper
    /// </summary>
    public class RegistryHelper
    {

        /// <summary>
        /// 得到默认浏览器的配置
        /// </summary>
        /// <returns></returns>
        public static string GetDefaultIEConfig(DetectorClass deteClass = DetectorClass.Local)
        {
            // An empty value name reads the key's default value. Under http\shell\open\command,
            // that value holds the command line that opens http links.
            if (deteClass == DetectorClass.Local)
            {
                return GetLocalRegistryValue(Registry.ClassesRoot, "http\\shell\\open\\command", "").ToString();
            }
            else
            {
                // The remote branch reads the same default value through WMI as a string kind. Any
                // WMI failure is rethrown by GetRemoteRegistryValue and is not caught here.
                return GetRemoteRegistryValue(RegistryHive.ClassesRoot, "http\\shell\\open\\command", "", RegistryValueKind.String, deteClass).ToString();
            }
        }

        /// <summary>
        /// 取得默认浏览器的版本号
        /// </summary>
        /// <returns></returns>
        public static string GetDefaultIEVersion(DetectorClass deteClass = DetectorClass.Local)
        {
            if (deteClass == DetectorClass.Local)
            {
                return GetLocalRegistryValue(Registry.LocalMachine, "software\\\\Microsoft\\\\Internet Explorer", "Version").ToString();
            }
            else
            {
                return GetRemoteRegistryValue(RegistryHive.LocalMachine, "software\\\\Microsoft\\\\Internet Explorer", "Version", RegistryValueKind.String, deteClass).ToString();
            }
        }
        /// <summary>
        /// 判断是否已加入信任区域
        /// </summary>
        /// <returns></returns>
        public static bool GetHostTrustPint(DetectorClass deteClass = DetectorClass.Local)
        {
            ManagementScope connectScope;
            bool bRtn = true;

            // hostnameAndIp describes the machine this application is configured for.
            // hostnameAndIp1 below describes the machine selected by deteClass. Element 1 of each
            // array is compared to decide whether they are the same host.
            string[] hostnameAndIp = SystemInfoHelper.GetHostNameAndIp(ConfigInfo.App_MachineName);
            string RangesSubKeyPath = "SOFTWARE\\MICROSOFT\\WINDOWS\\CURRENTVERSION\\INTERNET SETTINGS\\ZONEMAP\\RANGES";
            string[] subKeyNames = null;
            OptionConfig opConfig = ConfigInfo.GetOptionConfig(deteClass);

            string[] hostnameAndIp1 = SystemInfoHelper.GetHostNameAndIp(opConfig.MachineName);
            
            //是服务端
            if (ConfigInfo.App_IsLocalHost && deteClass == DetectorClass.Local)
            {
                //客户端是本机
                return true;
            }
            // If element 1 matches, client and target are one machine and no zone entry is needed,
            // so the method returns true without opening a WMI connection.
            if (hostnameAndIp1[1].Equals(hostnameAndIp[1]))
            {
                //客户端是本机
                return true;
            } 
        
            ConnectionOptions connOptions = new ConnectionOptions() { Username = opConfig.UserName, Password = opConfig.Password };
            // When the option config marks the target as local, the scope is \\localhost and no
            // credentials are passed. Otherwise the configured machine name and credentials are
            // used.
            if (opConfig.IsLocalHost)
            {
                connectScope = new ManagementScope("\\\\localhost\\root\\default");
            }
            else
            {
                connectScope = new ManagementScope("\\\\" + opConfig.MachineName + "\\root\\default", connOptions);
            }

            // StdRegProv is a static WMI class. ManagementClass derives from ManagementObject, so
            // the cast succeeds and gives access to GetMethodParameters and InvokeMethod.
            ManagementObject wmiReg = (ManagementObject)new ManagementClass(connectScope, new ManagementPath("StdRegProv"), null);

            // 2147483649 equals 0x80000001, the same code GetRemoteRegistryValue uses for
            // RegistryHive.CurrentUser. The Ranges enumeration therefore runs in the current user
            // hive.
            UInt32 uhDefKey = Convert.ToUInt32(2147483649);

            ManagementBaseObject inPar = wmiReg.GetMethodParameters("EnumKey");
            inPar["hDefKey"] = uhDefKey;
            inPar["sSubKeyName"] = RangesSubKeyPath;
            ManagementBaseObject outPar = wmiReg.InvokeMethod("EnumKey", inPar, null);
            // The as-cast yields null if sNames is absent or is not a string array. The null check
            // below then leaves the result false.
            subKeyNames = outPar["sNames"] as string[];

            string tmpKey = "";

            // From here the default is false. Only a Ranges subkey whose :Range value equals
            // element 1 of hostnameAndIp turns the result true.
            bRtn = false;

            if (subKeyNames != null)
            {
                foreach (var keyName in subKeyNames)
                {
                    tmpKey = RangesSubKeyPath + "\\" + keyName;
                    // Each candidate subkey is read through GetRemoteRegistryValue against the
                    // machine in the option config for deteClass. A missing :Range value comes
                    // back as "" and simply fails the comparison.
                    if (GetRemoteRegistryValue(RegistryHive.CurrentUser, tmpKey, ":Range", RegistryValueKind.String, deteClass).ToString() == hostnameAndIp[1])
                    {
                        return true;
                    }
                }
            }

            return bRtn;
        }


        /// <summary>
        /// 取得Web.config节点值
        /// </summary>
        /// <returns></returns>
        public static string GetKDWebConfigValue(string key, DetectorClass deteClass = DetectorClass.Local)
        {
            string Version = "";
            if (deteClass == DetectorClass.Local)
            {
                // The Wow6432Node path, where 32-bit software writes under HKLM on a 64-bit OS, is
                // tried first. If the result is empty, the native SOFTWARE path is tried next. For
                // example, on a machine without that node the first read gives "" and the second
                // read gives the real value.
                Version = GetLocalRegistryValue(Registry.LocalMachine, "SOFTWARE\\Wow6432Node\\KINGDEE\\WebConfig", key).ToString();
                if (string.IsNullOrEmpty(Version))
                {
                    Version = GetLocalRegistryValue(Registry.LocalMachine, "SOFTWARE\\KINGDEE\\WebConfig", key).ToString();
                }
            }
            else
            {
                // The same two-step fallback runs on the remote machine. Exceptions from WMI
                // propagate to the caller.
                Version = GetRemoteRegistryValue(RegistryHive.LocalMachine, "SOFTWARE\\Wow6432Node\\KINGDEE\\WebConfig", key, RegistryValueKind.String, deteClass).ToString();
                if (string.IsNullOrEmpty(Version))
                {
                    Version = GetRemoteRegistryValue(RegistryHive.LocalMachine, "SOFTWARE\\KINGDEE\\WebConfig", key, RegistryValueKind.String, deteClass).ToString();
                }
            }
            return Version;
        }
        /// <summary>
        /// 是否是64位机
        /// </summary>
        /// <returns></returns>
        public static bool Is64BitSystem(DetectorClass deteClass = DetectorClass.Local)
        {

            // The result depends only on whether a ProductName value exists under the Wow6432Node
            // copy of CurrentVersion; that node is present on 64-bit Windows.
            string subKeyName = "SOFTWARE\\Wow6432Node\\Microsoft\\Windows NT\\CurrentVersion";
            string keyName = "ProductName";
            string result = "";

            if (deteClass == DetectorClass.Local)
            {
                result = GetLocalRegistryValue(Registry.LocalMachine, subKeyName, keyName).ToString();
            }
            else
            {
                result = GetRemoteRegistryValue(RegistryHive.LocalMachine, subKeyName, keyName,
               RegistryValueKind.String, deteClass).ToString();
            }

            // Both readers return "" when the key or the value is missing, so an empty result
            // means false and any text means true.
            if (string.IsNullOrEmpty(result))
            {
                return false;
            }
            else
            {
                return true;
            }
        }


        /// <summary>
        /// 得到根键的值名称
        /// </summary>
        /// <param name="rootKey"></param>
        /// <returns></returns>
        private static RegistryHive GetRegistryHive(RegistryKey rootKey)
        {
            // The mapping uses the key's Name string, so only the five predefined root names are
            // recognised.
            switch (rootKey.Name)
            {
                case "HKEY_CLASSES_ROOT":
                    return RegistryHive.ClassesRoot;
                case "HKEY_CURRENT_USER":
                    return RegistryHive.CurrentUser;
                case "HKEY_LOCAL_MACHINE":
                    return RegistryHive.LocalMachine;
                case "HKEY_USERS":
                    return RegistryHive.Users;
                case "HKEY_CURRENT_CONFIG":
                    return RegistryHive.CurrentConfig;

            }
            // Any other key falls back to ClassesRoot. That includes an opened subkey, whose Name
            // is a full path.
            return RegistryHive.ClassesRoot;
        }
        /// <summary>
        /// 取得本机注册表的键值
        /// </summary>
        /// <param name="rootKey"></param>
        /// <param name="subKeyName"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static object GetLocalRegistryValue(RegistryKey rootKey, string subKeyName, string key)
        {
            RegistryKey regWD = null;
            // The view passed to RegistryExtensions.OpenBaseKey follows
            // WindowsHelper.GetWindowsBits: X64 when it reports a 64-bit OS, X86 otherwise.
            if (WindowsHelper.GetWindowsBits() == WindowsHelper.WindowsBits.OS64Bits)
            {
                regWD = RegistryExtensions.OpenBaseKey(GetRegistryHive(rootKey), RegistryExtensions.RegistryHiveType.X64);
            }
            else
            {
                regWD = RegistryExtensions.OpenBaseKey(GetRegistryHive(rootKey), RegistryExtensions.RegistryHiveType.X86);
            }

            try
            {
                // A missing subkey gives "", and a missing value gives the "" default passed to
                // GetValue, so callers never receive null. An existing value keeps its registry
                // type: a DWORD comes back as a boxed int and a multi-string as string[].
                RegistryKey regWDKey = regWD.OpenSubKey(subKeyName);
                if (regWDKey != null)
                {
                    return regWDKey.GetValue(key, "");
                }
                return "";
            }
            catch (Exception ex)
            {
                // The exception is rethrown with the same message and the original as the inner
                // exception. Unlike IsItemExist, this method reports failures to its caller.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// 本机上项是否存在
        /// </summary>
        /// <param name="rootKey"></param>
        /// <param name="subKeyName"></param>
        /// <returns></returns>
        public static bool IsItemExist(RegistryKey rootKey, string subKeyName)
        {
            RegistryKey regWD = null;
            if (WindowsHelper.GetWindowsBits() == WindowsHelper.WindowsBits.OS64Bits)
            {
                regWD = RegistryExtensions.OpenBaseKey(GetRegistryHive(rootKey), RegistryExtensions.RegistryHiveType.X64);
            }
            else
            {
                regWD = RegistryExtensions.OpenBaseKey(GetRegistryHive(rootKey), RegistryExtensions.RegistryHiveType.X86);
            }

            try
            {
                // Only the existence of the subkey is tested; no value inside it is read.
                if (regWD.OpenSubKey(subKeyName) != null)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                // The error is logged and reported as absent, so a permission failure and a
                // missing key look the same to the caller.
                LogHelper.Error("RegistryHelper->IsItemExist" + ex);
                return false;
            }
        }

        /// <summary>
        /// 比较注册表的键值
        /// </summary>
        /// <param name="rootKey"></param>
        /// <param name="subKeyName"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static WorkResult CompRegistryValue(string NameEx, RegistryKey rootKey, string subKeyName, string key, string value)
        {
            WorkResult wr = new WorkResult();
            try
            {
                // The chained OpenSubKey returns null when the subkey is missing, which selects
                // the not-installed branch below.
                RegistryKey regWD = RegistryExtensions.OpenBaseKey(GetRegistryHive(rootKey),
                    WindowsHelper.GetWindowsBits() == WindowsHelper.WindowsBits.OS64Bits ? RegistryExtensions.RegistryHiveType.X64 : RegistryExtensions.RegistryHiveType.X86).OpenSubKey(subKeyName);
                if (regWD != null)
                {
                    // The check has three levels. A null key checks only that the subkey is
                    // present. A null value requires only that the named value exists. Otherwise
                    // the value's string form must equal value exactly, so a stored DWORD 1
                    // matches "1" but not "01".
                    if (key == null)
                    {
                        wr.IsSuccessful = true;
                    }
                    else
                    {
                        if (regWD.GetValue(key) != null)
                        {
                            if (value == null)
                            {
                                wr.IsSuccessful = true;
                            }
                            else
                            {
                                wr.IsSuccessful = regWD.GetValue(key, "").ToString() == value;
                            }
                        }
                        else
                        {
                            wr.IsSuccessful = false;
                        }

                    }
                    wr.Message.Add(NameEx + "已存在该组件，无需安装");
                }
                else
                {
                    wr.IsSuccessful = false;
                    wr.Message.Add(NameEx + "不存在该组件或版本过低，需重新安装");
                }
                // WorkStatus true records that the lookup ran without an exception, whatever the
                // component's state. The catch sets it to false.
                wr.WorkStatus = true;
            }

            catch (Exception ex)
            {
                wr.IsSuccessful = false;
                wr.WorkStatus = false;
                // Clearing first leaves the error text as the only message after a failure part
                // way through.
                wr.Message.Clear();
                wr.Message.Add(ResManager.LoadKDString(NameEx + "查找注册表发生错误", "013001050918", SubSystemType.Tools));
                wr.ErrorMessage = ex.Message;
                LogHelper.Error("RegistryHelper->CompRegistryValue: ", ex);
            }

            return wr;
        }

        #region 获取根键值
        /// <summary>
        /// 取得根键
        /// </summary>
        /// <param name="sRegCheckRoot"></param>
        /// <returns></returns>
        public static RegistryKey GetRootRegKey(string sRegCheckRoot)
        {
            // Only three exact upper-case names match. Anything else, including HKEY_USERS or a
            // lower-case spelling, returns null.
            switch (sRegCheckRoot)
            {
                case "HKEY_LOCAL_MACHINE":
                    return Registry.LocalMachine;
                case "HKEY_CURRENT_USER":
                    return Registry.CurrentUser;
                case "HKEY_CLASSES_ROOT":
                    return Registry.ClassesRoot;
            }
            return null;
        }
        #endregion
        /// <summary>
        /// 得到MSMQ路径
        /// </summary>
        /// <returns></returns>
        public static string GetMSMQRootPath(DetectorClass deteClass = DetectorClass.Local)
        {
            if (deteClass == DetectorClass.Local)
            {
                // The MsmqRootPath value under the MSMQ Parameters key is returned as text; a
                // missing key or value returns "".
                return GetLocalRegistryValue(Registry.LocalMachine, "SOFTWARE\\Microsoft\\MSMQ\\Parameters", "MsmqRootPath").ToString();
            }
            else
            {
                return GetRemoteRegistryValue(RegistryHive.LocalMachine, "SOFTWARE\\Microsoft\\MSMQ\\Parameters", "MsmqRootPath", RegistryValueKind.String, deteClass).ToString();
            }
        }

        /// <summary>
        /// 得到odac的安装路径
        /// </summary>
        /// <returns></returns>
        public static string GetODACInstall(DetectorClass deteClass = DetectorClass.Local)
        {
            if (deteClass == DetectorClass.Local)
            {
                // An empty value name reads the default value of the ODAC key.
                return GetLocalRegistryValue(Registry.LocalMachine, "SOFTWARE\\Microsoft\\Windows\\ODAC", "").ToString();
            }
            else
            {
                return GetRemoteRegistryValue(RegistryHive.LocalMachine, "SOFTWARE\\Microsoft\\Windows\\ODAC", "", RegistryValueKind.String, deteClass).ToString();
            }
        }

        /// <summary>
        /// 远程取得注册表的键值
        /// </summary>
        /// <param name="rootKey"></param>
        /// <param name="subKeyName"></param>
        /// <param name="keyName"></param>
        /// <param name="rvKind"></param>
        /// <returns></returns>
        public static object GetRemoteRegistryValue(RegistryHive rootKey, string subKeyName, string keyName, RegistryValueKind rvKind, DetectorClass deteClass = DetectorClass.Local)
        {
            // This overload resolves the connection settings for deteClass and forwards to the
            // overload that takes an OptionConfig.
            OptionConfig opConfig = ConfigInfo.GetOptionConfig(deteClass);
            return GetRemoteRegistryValue(rootKey, subKeyName, keyName, rvKind, opConfig);
            
        }

        /// <summary>
        /// 远程取得注册表的键值
        /// </summary>
        /// <param name="rootKey"></param>
        /// <param name="subKeyName"></param>
        /// <param name="keyName"></param>
        /// <param name="rvKind"></param>
        /// <returns></returns>
        public static object GetRemoteRegistryValue(RegistryHive rootKey, string subKeyName, string keyName, 
            RegistryValueKind rvKind, OptionConfig opConfig)
        {
            try
            {
                
                // The call connects to root\default, where StdRegProv lives, on
                // opConfig.MachineName using the configured user name and password.
                ConnectionOptions connOptions = new ConnectionOptions() { Username = opConfig.UserName, 
                Password = opConfig.Password };
              
                  ManagementClass regProvider = new ManagementClass(new ManagementScope("\\\\" + opConfig.MachineName + "\\root\\default", connOptions),
                new ManagementPath("StdRegProv"), null);
                 // HIVE holds the numeric root code that StdRegProv expects. It starts as
                 // LocalMachine's 0x80000002 and each case below overwrites it, so a hive with no
                 // case falls back to LocalMachine.
                 Object HIVE = Convert.ToUInt32(0x80000002);
                 switch (rootKey)
                 {
                     case RegistryHive.ClassesRoot:
                         HIVE = 0x80000000;
                         break;
                     case RegistryHive.CurrentUser:
                         HIVE = 0x80000001;
                         break;
                     case RegistryHive.LocalMachine:
                         HIVE = 0x80000002;
                         break;
                     case RegistryHive.Users:
                         HIVE = 0x80000003;
                         break;
                     case RegistryHive.PerformanceData:
                         HIVE = 0x80000004;
                         break;
                     case RegistryHive.CurrentConfig:
                         HIVE = 0x80000005;
                         break;
                     case RegistryHive.DynData:
                         HIVE = 0x80000006;
                         break;
                 }
                 string method = "";
                 // Each value kind selects the matching StdRegProv getter. QWord, Unknown and any
                 // other kind return "" without calling WMI.
                 switch (rvKind)
                 {
                     case RegistryValueKind.String:
                         method = "GetStringValue";
                         break;
                     case RegistryValueKind.ExpandString:
                         method = "GetExpandedStringValue";
                         break;
                     case RegistryValueKind.Binary:
                         method = "GetBinaryValue";
                         break;
                     case RegistryValueKind.DWord:
                         method = "GetDWORDValue";
                         break;
                     case RegistryValueKind.MultiString:
                         method = "GetMultiStringValue";
                         break;
                     case RegistryValueKind.Unknown:
                     case RegistryValueKind.QWord:
                     default:
                         return "";
                 }
                 // The fourth slot is the output parameter. InvokeMethod with an object array
                 // writes the method's outputs back into that array, so parameters[3] holds the
                 // read value after the call.
                 object[] parameters = { HIVE, subKeyName, keyName, null };
                 regProvider.InvokeMethod(method, parameters);
                 // A null output is turned into "" so that callers can call ToString on the
                 // result.
                 if (parameters[3] != null)
                 {
                     return parameters[3];
                 }
                 return "";
            }
            catch (Exception ex)
            {
                // The exception is rethrown with its message and the original as the inner
                // exception, so WMI connection or access errors reach the caller.
                throw new Exception(ex.Message, ex);
            }

        }

        /// <summary>
        /// 取得silverlight版本号
        /// </summary>
        /// <returns></returns>
        public static string GetSilverlightVersion(string key, DetectorClass deteClass = DetectorClass.Local)
        {
            if (deteClass == DetectorClass.Local)
            {
                // Reads whichever value name the caller passes from the Silverlight key under HKLM
                // SOFTWARE\Microsoft.
                return GetLocalRegistryValue(Registry.LocalMachine, "SOFTWARE\\Microsoft\\Silverlight", key).ToString();
             }
            else
            {
                return GetRemoteRegistryValue(RegistryHive.LocalMachine, "SOFTWARE\\Microsoft\\Silverlight", key,
                RegistryValueKind.String, deteClass).ToString();
            }
           
        }

        /// <summary>
        /// 取得WIC版本号
        /// </summary>
        /// <returns></returns>
        public static string GetWICVersion(string key, DetectorClass deteClass = DetectorClass.Local)
        {
            if (deteClass == DetectorClass.Local)
            {
                // Reads the given value name from the WIC entry under the Uninstall key.
                return GetLocalRegistryValue(Registry.LocalMachine, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\WIC", key).ToString();
            }
            else
            {
                return GetRemoteRegistryValue(RegistryHive.LocalMachine, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\WIC", key, RegistryValueKind.String, deteClass).ToString();
            }
        }

        #region 信任安全域
        /// <summary>
        /// 设置信任安全域
        /// </summary>
        /// <returns></returns>
        public static string SetHostTrustPint(DetectorClass deteClass = DetectorClass.Local)
        {
            try
            {
                // The entry is named after element 1 of hostnameAndIp. For example, element 1
                // "host1" gives the subkey Ranges\Rangehost1 with :Range "host1" and http 2.
                string[] hostnameAndIp = SystemInfoHelper.GetHostNameAndIp(ConfigInfo.App_MachineName);
                string RangesSubKeyPath = "SOFTWARE\\MICROSOFT\\WINDOWS\\CURRENTVERSION\\INTERNET SETTINGS\\ZONEMAP\\RANGES";

                //是服务端
                if (ConfigInfo.App_IsLocalHost && deteClass == DetectorClass.Local)
                {
                    //客户端是本机
                    RangesSubKeyPath = RangesSubKeyPath + "\\Range" + hostnameAndIp[1];
                    // The key must be created first, because SetLocalRegistryValue opens it with
                    // OpenSubKey and writes nothing when the key is missing. The handle
                    // CreateSubKey returns is closed at once.
                    Registry.CurrentUser.CreateSubKey(RangesSubKeyPath).Close();
                    SetLocalRegistryValue(Registry.CurrentUser, RangesSubKeyPath, ":Range", hostnameAndIp[1], RegistryValueKind.String);
                    // The http value 2 assigns http addresses in this range to zone 2, the Trusted
                    // sites zone.
                    SetLocalRegistryValue(Registry.CurrentUser, RangesSubKeyPath, "http", 2, RegistryValueKind.DWord);
                }
                else
                {
                    ManagementScope connectScope;

                    OptionConfig opConfig = ConfigInfo.GetOptionConfig(deteClass);
                    ConnectionOptions connOptions = new ConnectionOptions() { Username = opConfig.UserName, Password = opConfig.Password };
                    // The CreateKey call connects to localhost without credentials when the option
                    // config marks the target as local, and to the configured machine otherwise.
                    if (opConfig.IsLocalHost)
                    {
                        connectScope = new ManagementScope("\\\\localhost\\root\\default");
                    }
                    else
                    {
                        connectScope = new ManagementScope("\\\\" + opConfig.MachineName + "\\root\\default", connOptions);
                    }

                    ManagementObject wmiReg = (ManagementObject)new ManagementClass(connectScope, new ManagementPath("StdRegProv"), null);

                    //创建注册表子键的构架
                    RangesSubKeyPath = RangesSubKeyPath + "\\Range" + hostnameAndIp[1];
                    // 0x80000001 is the current user hive. The key is created there first, and the
                    // two values are then written into it through SetRemoteRegistryValue.
                    UInt32 uhDefKey = Convert.ToUInt32(2147483649);

                    ManagementBaseObject inPar = wmiReg.GetMethodParameters("CreateKey");
                    inPar["hDefKey"] = uhDefKey;
                    inPar["sSubKeyName"] = RangesSubKeyPath;
                    wmiReg.InvokeMethod("CreateKey", inPar, null);

                    //写入对应值
                    SetRemoteRegistryValue(RegistryHive.CurrentUser, RangesSubKeyPath, ":Range", hostnameAndIp[1], RegistryValueKind.String, deteClass);
                    SetRemoteRegistryValue(RegistryHive.CurrentUser, RangesSubKeyPath, "http", 2, RegistryValueKind.DWord, deteClass);
                }

                // An empty string means success. On failure the exception message is returned
                // instead of thrown, so callers test the result for "".
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        #endregion

        #region 设置机器注册表键值
        /// <summary>
        /// 设置本机值
        /// </summary>
        /// <param name="rootKey"></param>
        /// <param name="subKeyName"></param>
        /// <param name="keyName"></param>
        /// <param name="keyValue"></param>
        /// <param name="valueKind"></param>
        public static void SetLocalRegistryValue(RegistryKey rootKey, string subKeyName, string keyName, object keyValue, RegistryValueKind valueKind)
        {
            RegistryKey regWD = null;
            if (WindowsHelper.GetWindowsBits() == WindowsHelper.WindowsBits.OS64Bits)
            {
                regWD = RegistryExtensions.OpenBaseKey(GetRegistryHive(rootKey), RegistryExtensions.RegistryHiveType.X64);
            }
            else
            {
                regWD = RegistryExtensions.OpenBaseKey(GetRegistryHive(rootKey), RegistryExtensions.RegistryHiveType.X86);
            }
            // The subkey is opened writable. If it does not exist nothing is written and no error
            // is raised, which is why SetHostTrustPint creates the key first.
            RegistryKey regWDKey = regWD.OpenSubKey(subKeyName, true);
            if (regWDKey != null)
            {
                regWDKey.SetValue(keyName, keyValue, valueKind);
            }
        }

        /// <summary>
        ///  设置远程值
        /// </summary>
        /// <param name="rootKey"></param>
        /// <param name="subKeyName"></param>
        /// <param name="keyName"></param>
        /// <param name="keyValue"></param>
        /// <param name="valueKind"></param>
        public static void SetRemoteRegistryValue(RegistryHive rootKey, string subKeyName, string keyName, object keyValue, RegistryValueKind valueKind, DetectorClass deteClass = DetectorClass.Local)
        {
            OptionConfig opConfig = ConfigInfo.GetOptionConfig(deteClass);
            ConnectionOptions connOptions = new ConnectionOptions() { Username = opConfig.UserName, Password = opConfig.Password };
            ManagementClass regProvider = new ManagementClass(new ManagementScope("\\\\" + opConfig.MachineName + "\\root\\default", connOptions),
                new ManagementPath("StdRegProv"), null);
            // The hive codes are the same as in GetRemoteRegistryValue, with LocalMachine's
            // 0x80000002 as the fallback.
            Object HIVE = Convert.ToUInt32(0x80000002);
            switch (rootKey)
            {
                case RegistryHive.ClassesRoot:
                    HIVE = 0x80000000;
                    break;
                case RegistryHive.CurrentUser:
                    HIVE = 0x80000001;
                    break;
                case RegistryHive.LocalMachine:
                    HIVE = 0x80000002;
                    break;
                case RegistryHive.Users:
                    HIVE = 0x80000003;
                    break;
                case RegistryHive.PerformanceData:
                    HIVE = 0x80000004;
                    break;
                case RegistryHive.CurrentConfig:
                    HIVE = 0x80000005;
                    break;
                case RegistryHive.DynData:
                    HIVE = 0x80000006;
                    break;
            }
            string method = "";
            // The valueKind selects the StdRegProv setter whose name mirrors the getter chosen in
            // GetRemoteRegistryValue.
            switch (valueKind)
            {
                case RegistryValueKind.String:
                    method = "SetStringValue";
                    break;
                case RegistryValueKind.ExpandString:
                    method = "SetExpandedStringValue";
                    break;
                case RegistryValueKind.Binary:
                    method = "SetBinaryValue";
                    break;
                case RegistryValueKind.DWord:
                    method = "SetDWORDValue";
                    break;
                case RegistryValueKind.MultiString:
                    method = "SetMultiStringValue";
                    break;
            }
            // keyValue is passed as given, so its type must suit the chosen setter;
            // SetHostTrustPint, for example, passes an int for SetDWORDValue.
            object[] parameters = { HIVE, subKeyName, keyName, keyValue };
            regProvider.InvokeMethod(method, parameters);
        }
        #endregion


        /// <summary>
        /// 设置开机自动策略
        /// </summary>
        /// <returns></returns>
        public static bool SetAutoStart()
        {
            try
            {
                // This writes the running executable's path to the value named by
                // AssistConst.StartupValue, under AssistConst.StartupKey in the current user hive.
                // If that key is missing, OpenSubKey returns null and the resulting exception is
                // logged and reported as false.
                Microsoft.Win32.Registry.CurrentUser.OpenSubKey(AssistConst.StartupKey, true).SetValue(AssistConst.StartupValue,Application.ExecutablePath.ToString());
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("RegistryHelper->SetAutoStart: ", ex);
                return false; 
            }
        }
    }
}
