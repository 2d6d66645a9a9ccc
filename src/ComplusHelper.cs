/*
 * Reads and repairs COM+, DCOM and MSDTC settings, plus patch, OS and share details, on this
 * machine or on a remote one chosen by a DetectorClass. DCOM and MSDTC flags are HKLM registry
 * values that RegistryHelper reads or writes, locally or remotely. Patch, OS version and share
 * checks query WMI, using credentials from ConfigInfo.GetOptionConfig for remote targets. The COM+
 * checks share GetCatalogCollection, which opens the Applications collection on ConfigInfo's
 * machine, and IsNeedDeal, which narrows the work to selected applications. Each Get method maps
 * application names to a bool, and its matching Repair method writes the setting, saves, and
 * reports only the applications it changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using COMAdmin;
using Microsoft.Win32;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// COM+配置辅助类
    /// </summary>
    public class ComplusHelper
    {
        /// <summary>
        /// Native helpers from KDAcl.dll. SetEveryoneRight treats a zero return from
        /// AddEveryoneRight as success, and EveryoneHasRight reports its answer through the ref
        /// flag.
        /// </summary>
        [DllImport(@"KDAcl.dll")]
        protected extern static UInt32 AddEveryoneRight();

        [DllImport(@"KDAcl.dll", CallingConvention = CallingConvention.StdCall)]
        protected extern static int EveryoneHasRight(ref bool bRight);

        /// <summary>
        /// Shared by the three Repair methods so that two repairs never modify and save the catalog
        /// at the same time.
        /// </summary>
        private static object m_objLock = new object();

        /// <summary>
        /// 判断是否拥有Everyone权限
        /// </summary>
        public static bool ExistEveryoneRight()
        {
            // bExist starts false, so it stays false if the native call leaves the flag untouched;
            // the call's int result is ignored.
            bool bExist = false;
            EveryoneHasRight(ref bExist);
            return bExist;
        }

        /// <summary>
        /// 设置Everyone权限
        /// </summary>
        public static bool SetEveryoneRight()
        {
            UInt32 dw = AddEveryoneRight();
            return dw == 0;
        }

        /// <summary>
        /// 判断MSDTC是否允许访问
        /// </summary>
        /// <param name="property">相关属性</param>
        /// <param name="deteClass">检测类</param>
        public static bool AllowDtcAccess(NetworkDtc property, DetectorClass deteClass = DetectorClass.Local)
        {
            object objValue;
            // MSDTC flags are DWORD values under this key, each named by GetDtcKeyName.
            string keyName = "SOFTWARE\\Microsoft\\MSDTC\\Security";
            string valueName = GetDtcKeyName(property);

            if (deteClass == DetectorClass.Local)
            {
                objValue = RegistryHelper.GetLocalRegistryValue(
                    Registry.LocalMachine, keyName, valueName);
            }
            else  //检测远程
            {
                objValue = RegistryHelper.GetRemoteRegistryValue(
                    RegistryHive.LocalMachine, keyName, valueName, RegistryValueKind.DWord, deteClass);
            }

            // Only a stored 1 means allowed. A missing value reaches GetInt as null, which gives 0
            // and so false.
            return (GetInt(objValue) == 1);
        }

        /// <summary>
        /// 启用或禁用DCOM
        /// </summary>
        /// <param name="enabled">禁用/启用DCOM</param>
        /// <param name="deteClass">检测类</param>
        public static void EnableDCOM(bool enabled, DetectorClass deteClass = DetectorClass.Local)
        {
            // DCOM is switched by the string value "Y" or "N" rather than a DWORD, and
            // IsEnabledDCOM reads the same value back.
            string keyName = "Software\\Microsoft\\Ole";
            string valueName = "EnableDCOM";

            string valueData;
            if (enabled)
            {
                valueData = "Y";
            }
            else
            {
                valueData = "N";
            }

            if (deteClass == DetectorClass.Local)
            {
                RegistryHelper.SetLocalRegistryValue(
                    Registry.LocalMachine, keyName, valueName, valueData, RegistryValueKind.String);
            }
            else
            {
                RegistryHelper.SetRemoteRegistryValue(
                    RegistryHive.LocalMachine, keyName, valueName, valueData, RegistryValueKind.String, deteClass);
            }
        }

        /// <summary>
        /// 启用或禁用MSDTC访问
        /// </summary>
        /// <param name="property">相关属性</param>
        /// <param name="enabled">禁用/启用</param>
        /// <param name="deteClass">检测类</param>
        public static void EnableDtcAccess(
            NetworkDtc property, bool enabled, DetectorClass deteClass = DetectorClass.Local)
        {
            string keyName = "SOFTWARE\\Microsoft\\MSDTC\\Security";
            string valueName = GetDtcKeyName(property);

            // Written as DWORD 1 or 0, which is exactly what AllowDtcAccess tests for.
            int status;
            if (enabled)
            {
                status = 1;
            }
            else
            {
                status = 0;
            }

            if (deteClass == DetectorClass.Local)
            {
                RegistryHelper.SetLocalRegistryValue(
                    Registry.LocalMachine, keyName, valueName, status, RegistryValueKind.DWord);
            }
            else
            {
                RegistryHelper.SetRemoteRegistryValue(
                    RegistryHive.LocalMachine, keyName, valueName, status, RegistryValueKind.DWord, deteClass);
            }
        }

        /// <summary>
        /// 获取访问检查级别
        /// </summary>
        /// <returns>[应用名]是否启用访问检查</returns>
        public static Hashtable GetAccessChecksLevel()
        {
            Hashtable hashTable = new Hashtable();

            // Populate loads the applications from the catalog; the collection is empty to the
            // enumerator until this runs.
            COMAdminCatalogCollection appCollection = GetCatalogCollection();
            appCollection.Populate();

            IEnumerator enumerator = appCollection.GetEnumerator();
            while (enumerator.MoveNext())
            {
                ICatalogObject cataObjApp = (ICatalogObject)enumerator.Current;
                if (!IsNeedDeal(cataObjApp))
                {
                    continue;
                }
                // True is stored when AccessChecksLevel reads as 0. Any other value, or one GetInt
                // cannot parse, stores false.
                if (GetInt(cataObjApp.get_Value("AccessChecksLevel")) == 0)
                {
                    hashTable.Add(cataObjApp.Name as string, true);
                }
                else
                {
                    hashTable.Add(cataObjApp.Name as string, false);
                }
            }
            return hashTable;
        }

        /// <summary>
        /// 获取访问检查级别
        /// </summary>
        /// <returns>[应用名]是否启用访问检查</returns>
        public static Hashtable GetAppAccessCheck()
        {
            Hashtable hashTable = new Hashtable();

            COMAdminCatalogCollection appCollection = GetCatalogCollection();
            appCollection.Populate();

            IEnumerator enumerator = appCollection.GetEnumerator();
            while (enumerator.MoveNext())
            {
                ICatalogObject cataObjApp = (ICatalogObject)enumerator.Current;
                if (!IsNeedDeal(cataObjApp))
                {
                    continue;
                }
                // GetBool turns anything but a boxed true into false, so apps with checks
                // disabled, or with an unreadable value, map to true.
                if (!GetBool(cataObjApp.get_Value("ApplicationAccessChecksEnabled")))
                {
                    hashTable.Add(cataObjApp.Name as string, true);
                }
                else
                {
                    hashTable.Add(cataObjApp.Name as string, false);
                }
            }
            return hashTable;
        }

        /// <summary>
        /// 获取安全性
        /// </summary>
        /// <returns>[应用名]是否检查安全性</returns>
        public static Hashtable GetAuthLevel()
        {
            Hashtable hashTable = new Hashtable();

            COMAdminCatalogCollection appCollection = GetCatalogCollection();
            appCollection.Populate();

            IEnumerator enumerator = appCollection.GetEnumerator();
            while (enumerator.MoveNext())
            {
                ICatalogObject cataObjApp = (ICatalogObject)enumerator.Current;
                if (!IsNeedDeal(cataObjApp))
                {
                    continue;
                }
                // True only when Authentication and ImpersonationLevel both read as 2; for example
                // (2, 3) gives false.
                int value = GetInt(cataObjApp.get_Value("Authentication"));
                int val = GetInt(cataObjApp.get_Value("ImpersonationLevel"));
                if (value == 2 && val == 2)
                {
                    // The ContainsKey checks keep the first entry when two applications share a
                    // name, since Hashtable.Add throws on a duplicate key.
                    if (!hashTable.ContainsKey(cataObjApp.Name as string))
                    {
                        hashTable.Add(cataObjApp.Name as string, true);
                    }
                }
                else if (!hashTable.ContainsKey(cataObjApp.Name as string))
                {
                    hashTable.Add(cataObjApp.Name as string, false);
                }
            }
            return hashTable;
        }

        /// <summary>
        /// 转化为bool
        /// </summary>
        public static bool GetBool(object obj)
        {
            // Only a boxed bool is honored; null, the string "true" or an integer all return
            // false.
            bool ret = false;
            if (obj is bool)
            {
                ret = (bool)obj;
            }
            return ret;
        }

        /// <summary>
        /// 获取COM+应用程序
        /// </summary>
        private static COMAdminCatalogCollection GetCatalogCollection()
        {
            COMAdminCatalogClass catalog = new COMAdminCatalogClass();
            // Without Connect the catalog works on the local machine; otherwise it binds to
            // ConfigInfo.MachineName. All COM+ Get and Repair methods therefore follow ConfigInfo
            // rather than a DetectorClass.
            if (!ConfigInfo.IsLocalHost)
            {
                string machineName = ConfigInfo.MachineName;
                catalog.Connect(machineName);
            }
            COMAdminCatalogCollection appCollection = (COMAdminCatalogCollection)catalog.GetCollection("Applications");
            return appCollection;
        }

        /// <summary>
        /// 获取MSDTC相应的KeyName
        /// </summary>
        /// <param name="property">相应属性</param>
        public static string GetDtcKeyName(NetworkDtc property)
        {
            switch (property)
            {
                case NetworkDtc.Access:
                    return "NetworkDtcAccess";
                case NetworkDtc.AccessAdmin:
                    return "NetworkDtcAccessAdmin";
                case NetworkDtc.AccessClients:
                    return "NetworkDtcAccessClients";
                case NetworkDtc.AccessInbound:
                    return "NetworkDtcAccessInbound";
                case NetworkDtc.AccessOutbound:
                    return "NetworkDtcAccessOutbound";
                case NetworkDtc.AccessTip:
                    return "NetworkDtcAccessTip";
                case NetworkDtc.AccessTransactions:
                    return "NetworkDtcAccessTransactions";
                case NetworkDtc.DomainControllerState:
                    return "DomainControllerState";
                case NetworkDtc.XaTransactions:
                    return "XaTransactions";
            }
            // A NetworkDtc value without a case yields an empty value name.
            return "";
        }

        /// <summary>
        /// 获取安全性补丁信息列表
        /// </summary>
        public static List<Hashtable> GetFixList(DetectorClass deteClass = DetectorClass.Local)
        {
            List<Hashtable> fixList = new List<Hashtable>();

            #region 管理器路径格式
            // WMI namespace path, with the machine name placed in {0}.
            string basePath = "\\\\{0}\\root\\cimv2";
            #endregion

            ManagementScope scope = null;
            if (deteClass == DetectorClass.Local)
            {
                // The local scope uses "localhost" and the current user's credentials.
                scope = new ManagementScope(string.Format(basePath, "localhost"));
            }
            else
            {
                OptionConfig optionConfig = ConfigInfo.GetOptionConfig(deteClass);

                basePath = string.Format(basePath, optionConfig.MachineName);
                // Remote WMI logs in with the user name and password held in the OptionConfig for
                // this detector.
                ConnectionOptions oConn = new ConnectionOptions
                {
                    Username = optionConfig.UserName,
                    Password = optionConfig.Password
                };
                scope = new ManagementScope(basePath, oConn);
            }

            SelectQuery query = new SelectQuery("select * from Win32_QuickFixEngineering");

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
            foreach (ManagementObject result in searcher.Get())
            {
                Hashtable hashNode = new Hashtable();
                foreach (PropertyData prop in result.Properties)
                {
                    // Each property of a Win32_QuickFixEngineering instance becomes one
                    // name-to-value entry, so each installed fix becomes one Hashtable.
                    hashNode.Add(prop.Name, prop.Value);
                }
                fixList.Add(hashNode);
            }
            return fixList;
        }

        /// <summary>
        /// 获取操作系统补充程序包
        /// </summary>
        public static List<string> GetHotFix(DetectorClass deteClass = DetectorClass.Local)
        {
            List<string> hotFixList = new List<string>();

            string keyName = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\HotFix";
            string[] keyNames = null;
            if (deteClass == DetectorClass.Local)
            {
                // The HotFix key is opened only after it is found among the CurrentVersion
                // subkeys. A machine without that key leaves keyNames null and gets an empty list.
                string[] names = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion").GetSubKeyNames();
                foreach (string temp in names)
                {
                    if (temp == "HotFix")
                    {
                        keyNames = Registry.LocalMachine.OpenSubKey(keyName).GetSubKeyNames();
                    }
                }
            }
            else  //检测远程
            {
                OptionConfig optionConfig = ConfigInfo.GetOptionConfig(deteClass);
                ConnectionOptions oConn = new ConnectionOptions
                {
                    Username = optionConfig.UserName,
                    Password = optionConfig.Password
                };
                // Remotely the registry is read through the StdRegProv class in root\default,
                // calling EnumKey to list the subkeys of the same HotFix path.
                ManagementScope scope = new ManagementScope(
                    "\\\\" + optionConfig.MachineName + "\\root\\default", oConn);
                ManagementClass regProvider = new ManagementClass(
                    scope, new ManagementPath("StdRegProv"), null);

                ManagementBaseObject inPars;
                ManagementBaseObject outPars;
                uint intRegisty = 0x80000002;

                inPars = regProvider.GetMethodParameters("EnumKey");
                inPars["hDefKey"] = intRegisty;
                inPars["sSubKeyName"] = keyName;
                outPars = regProvider.InvokeMethod("EnumKey", inPars, null);

                // sNames can come back null, for example when EnumKey finds nothing, and the check
                // below turns that into an empty list.
                keyNames = outPars["sNames"] as string[];
            }

            if (keyNames != null && keyNames.Length > 0)
            {
                hotFixList.AddRange(keyNames);
            }

            return hotFixList;
        }

        /// <summary>
        /// 获取整数
        /// </summary>
        public static int GetInt(object obj)
        {
            int ret;
            // Formats the object to text and parses that text, so "2" and 2 both give 2, while
            // null, "" or "abc" give 0.
            int.TryParse(string.Format("{0}", obj), out ret);
            return ret;
        }

        /// <summary>
        /// 获取操作系统名称
        /// </summary>
        public static string GetOSName(DetectorClass deteClass = DetectorClass.Local)
        {
            string retName = "Unknown";
            Hashtable osVer = GetOSVersion(DetectorClass.Local);
            // An empty Version splits into one empty element that parses to 0, so the result stays
            // "Unknown". "6.1.7601" gives major 6 and goes on to read ProductName.
            string[] osArray = ((string)osVer["Version"]).Split('.');
            if (osArray.Length > 0)
            {
                int ver = 0;
                int.TryParse(osArray[0], out ver);
                // Major versions below 5 return "Unknown" without reading the registry.
                if (ver < 5)
                {
                    return retName;
                }
                string keyName = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion";
                string valueName = "ProductName";

                if (deteClass == DetectorClass.Local)
                {
                    // The value is cast with as, so a missing or non-string ProductName returns
                    // null rather than "Unknown".
                    retName = RegistryHelper.GetLocalRegistryValue(
                        Registry.LocalMachine, keyName, valueName) as string;
                }
                else  //检测远程
                {
                    retName = RegistryHelper.GetRemoteRegistryValue(
                        RegistryHive.LocalMachine, keyName, valueName, RegistryValueKind.String, deteClass) as string;
                }
            }
            return retName;
        }

        /// <summary>
        /// 获取操作系统的版本号信息
        /// </summary>
        public static Hashtable GetOSVersion(DetectorClass deteClass = DetectorClass.Local)
        {
            Hashtable osVersion = new Hashtable();
            string version = "";
            string sp = "";

            if (deteClass == DetectorClass.Local)
            {
                // The local version is built as Major.Minor.Build, e.g. "6.1.7601", and the
                // service pack comes from Environment.OSVersion.
                version = string.Format("{0}.{1}.{2}",
                    Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor, Environment.OSVersion.Version.Build);
                sp = Environment.OSVersion.ServicePack;
            }
            else  //检测远程
            {
                OptionConfig optionConfig = ConfigInfo.GetOptionConfig(deteClass);
                string path = string.Format("\\\\{0}\\root\\cimv2", optionConfig.MachineName);
                ConnectionOptions oConn = new ConnectionOptions
                {
                    Username = optionConfig.UserName,
                    Password = optionConfig.Password
                };
                ManagementScope scope = new ManagementScope(path, oConn);
                SelectQuery query = new SelectQuery("Win32_OperatingSystem");

                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
                // Only the first Win32_OperatingSystem instance is read; its Version and
                // CSDVersion supply the same two fields for a remote machine.
                foreach (ManagementObject result in searcher.Get())
                {
                    version = result["Version"] as string;
                    sp = result["CSDVersion"] as string;
                    break;
                }
            }

            // Null values are stored as "" so callers can Split or compare them without null
            // checks.
            osVersion["Version"] = (version == null) ? "" : version;
            osVersion["SP"] = (sp == null) ? "" : sp;

            return osVersion;
        }

        /// <summary>
        /// 判断是否启用DCOM
        /// </summary>
        /// <param name="deteClass">检测类</param>
        public static bool IsEnabledDCOM(DetectorClass deteClass = DetectorClass.Local)
        {
            string enabled;
            string keyName = "Software\\Microsoft\\Ole";
            string valueName = "EnableDCOM";

            if (deteClass == DetectorClass.Local)
            {
                enabled = RegistryHelper.GetLocalRegistryValue(
                    Registry.LocalMachine, keyName, valueName) as string;
            }
            else
            {
                enabled = RegistryHelper.GetRemoteRegistryValue(
                    RegistryHive.LocalMachine, keyName, valueName, RegistryValueKind.String, deteClass) as string;
            }

            // Case-insensitive match against "y"; a missing value gives null and counts as
            // disabled.
            return (string.Compare(enabled, "y", true) == 0);
        }

        /// <summary>
        /// 是否需要处理
        /// </summary>
        private static bool IsNeedDeal(ICatalogObject app)
        {
            // An application qualifies only when Activation reads as 1 and its name starts with
            // "ebo" or "kd" in any case. For example, "KDSvc" with activation 1 passes, but
            // "EboApp" with activation 0 does not.
            bool isNeedDeal = false;
            if (GetInt(app.get_Value("Activation")) != 1)
            {
                return isNeedDeal;
            }
            string appName = app.Name as string;
            if (!appName.StartsWith("ebo", System.StringComparison.OrdinalIgnoreCase) &&
                !appName.StartsWith("kd", System.StringComparison.OrdinalIgnoreCase))
            {
                return isNeedDeal;
            }
            return true;
        }

        /// <summary>
        /// IPC共享是否开启
        /// </summary>
        /// <param name="deteClass">检测类</param>
        public static bool IsShareIPC(DetectorClass deteClass = DetectorClass.Local)
        {
            string path = "\\\\{0}\\root\\cimv2";
            ManagementScope scope = null;
            if (deteClass == DetectorClass.Local)
            {
                scope = new ManagementScope(string.Format(path, "localhost"));
            }
            else  //检测远程
            {
                OptionConfig optionConfig = ConfigInfo.GetOptionConfig(deteClass);

                path = string.Format(path, optionConfig.MachineName);
                ConnectionOptions oConn = new ConnectionOptions
                {
                    Username = optionConfig.UserName,
                    Password = optionConfig.Password
                };
                scope = new ManagementScope(path, oConn);
            }

            // Scans each share on the target and returns true at the first one named IPC$,
            // compared case-insensitively.
            SelectQuery query = new SelectQuery("select * from Win32_Share");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
            foreach (ManagementObject result in searcher.Get())
            {
                string shareName = result["Name"] as string;
                if (string.Compare(shareName, "IPC$", true) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 修复应用程序访问检查级别
        /// </summary>
        /// <returns>修改key[应用名称],value[是否成功]</returns>
        public static Hashtable RepairAccessChecksLevel()
        {
            // Holding m_objLock keeps this read-modify-save pass from interleaving with the other
            // Repair methods.
            lock (m_objLock)
            {
                Hashtable hashTable = new Hashtable();

                COMAdminCatalogCollection appCollection = GetCatalogCollection();
                appCollection.Populate();

                IEnumerator enumerator = appCollection.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    ICatalogObject cataObjApp = (ICatalogObject)enumerator.Current;
                    if (!IsNeedDeal(cataObjApp))
                    {
                        continue;
                    }
                    // Each qualifying app not at level 0 is set to the application-level option
                    // and saved at once, so a later failure leaves earlier changes in place. Only
                    // changed apps appear in the result, each with true.
                    if (GetInt(cataObjApp.get_Value("AccessChecksLevel")) != 0)
                    {
                        cataObjApp.set_Value("AccessChecksLevel", COMAdminAccessChecksLevelOptions.COMAdminAccessChecksApplicationLevel);
                        appCollection.SaveChanges();
                        hashTable.Add((String)cataObjApp.Name, true);
                    }
                }

                return hashTable;
            }
        }

        /// <summary>
        /// 修复启用COM+应用程序访问
        /// </summary>
        /// <returns>修改key[应用名称],value[是否成功]</returns>
        public static Hashtable RepairAppAccessCheck()
        {
            lock (m_objLock)
            {
                Hashtable hashTable = new Hashtable();

                COMAdminCatalogCollection appCollection = GetCatalogCollection();
                appCollection.Populate();

                IEnumerator enumerator = appCollection.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    ICatalogObject cataObjApp = (ICatalogObject)enumerator.Current;
                    if (!IsNeedDeal(cataObjApp))
                    {
                        continue;
                    }
                    // Apps with application access checks on have them turned off and saved one at
                    // a time; apps already off are left out of the result.
                    if (GetBool(cataObjApp.get_Value("ApplicationAccessChecksEnabled")))
                    {
                        cataObjApp.set_Value("ApplicationAccessChecksEnabled", false);
                        appCollection.SaveChanges();
                        hashTable.Add((String)cataObjApp.Name, true);
                    }
                }

                return hashTable;
            }
        }

        /// <summary>
        /// 修复COM+应用程序安全性
        /// </summary>
        /// <returns>修改key[应用名称],value[是否成功]</returns>
        public static Hashtable RepairAuthLevel()
        {
            lock (m_objLock)
            {
                Hashtable hashTable = new Hashtable();

                COMAdminCatalogCollection appCollection = GetCatalogCollection();
                appCollection.Populate();

                IEnumerator enumerator = appCollection.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    ICatalogObject cataObjApp = (ICatalogObject)enumerator.Current;

                    if (!IsNeedDeal(cataObjApp))
                    {
                        continue;
                    }

                    int iAuth = GetInt(cataObjApp.get_Value("Authentication"));
                    int iImpLevel = GetInt(cataObjApp.get_Value("ImpersonationLevel"));

                    // If either value differs from 2, both are rewritten to the Connect
                    // authentication and Identify impersonation options and saved before the next
                    // app is read.
                    if (iAuth != 2 || iImpLevel != 2)
                    {
                        cataObjApp.set_Value("Authentication", COMAdminAuthenticationLevelOptions.COMAdminAuthenticationConnect);
                        cataObjApp.set_Value("ImpersonationLevel", COMAdminImpersonationLevelOptions.COMAdminImpersonationIdentify);
                        appCollection.SaveChanges();
                        // Same duplicate-name guard as GetAuthLevel.
                        if (!hashTable.ContainsKey(cataObjApp.Name as string))
                        {
                            hashTable.Add(cataObjApp.Name as string, true);
                        }
                    }
                }

                return hashTable;
            }
        }
    }
}
