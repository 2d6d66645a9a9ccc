/*
 * Looks up, inspects and starts Windows services through WMI's Win32_Service class in root\cimv2.
 * The target is localhost, or for a non-local DetectorClass the machine and credentials from
 * ConfigInfo.GetOptionConfig. GetServiceInstance is the shared lookup that GetServiceStartMode and
 * the name-based StartService build on. The service name is escaped before it is placed inside the
 * WQL literal. Two further helpers read SQL Server instance and version strings through
 * RegistryHelper. A static lock makes the start sequence run one call at a time.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// 随机服务Helper
    /// </summary>
    public class ServiceHelper
    {
        /// <summary>
        /// All calls to StartService(ManagementObject) share this lock, so changing the start mode
        /// and starting never interleave between threads.
        /// </summary>
        static object objectLock = new object();
        #region 取得服务实例
        /// <summary>
        /// 取得服务实例
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static ManagementObject GetServiceInstance(string serviceName, DetectorClass deteClass = DetectorClass.Local)
        {
            ManagementObject moService = null;

            try
            {
                string query = "\\\\{0}\\root\\cimv2";
                ManagementScope scope = null;
                // Local lookups connect to localhost with the current identity; other classes use
                // the configured machine name and credentials.
                if (deteClass == DetectorClass.Local)
                {
                    //本地服务器
                    scope = new ManagementScope(string.Format(query, "localhost"));
                }
                else
                {
                    OptionConfig opConfig = ConfigInfo.GetOptionConfig(deteClass);
                    query = string.Format(query, opConfig.MachineName);

                    ConnectionOptions connOptions = new ConnectionOptions() { Username = opConfig.UserName, Password = opConfig.Password };
                    scope = new ManagementScope(query, connOptions);
                }
                // Only name, State and StartMode are selected; these are the properties later read
                // from the returned object.
                ObjectQuery servquery = new ObjectQuery("select name,State,StartMode from Win32_Service where name = '" + EscapeWqlValue(serviceName) + "'");
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, servquery))
                {
                    // Only the first match is kept. With no match moService stays null, which
                    // callers treat as a missing service.
                    System.Collections.IEnumerator Rator = (searcher.Get()).GetEnumerator();
                    if (Rator.MoveNext())
                    {
                        moService = Rator.Current as ManagementObject;
                    }
                }
            }
            catch (Exception ex)
            {

                // The exception is rethrown with its message and the original as the inner
                // exception, so connection or query failures reach the caller.
                throw new Exception(ex.Message, ex);
            }
            return moService;
        }

        /// <summary>
        /// 服务是否存在
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static bool IsServiceExists(string serviceName, DetectorClass deteClass = DetectorClass.Local)
        {
            bool result = false;

            string query = "\\\\{0}\\root\\cimv2";
            ManagementScope scope = null;
            if (deteClass == DetectorClass.Local)
            {
                //本地服务器
                scope = new ManagementScope(string.Format(query, "localhost"));
            }
            else
            {
                OptionConfig opConfig = ConfigInfo.GetOptionConfig(deteClass);
                query = string.Format(query, opConfig.MachineName);

                ConnectionOptions connOptions = new ConnectionOptions() { Username = opConfig.UserName, Password = opConfig.Password };
                scope = new ManagementScope(query, connOptions);
            }
            // Only the number of matches is used; any match counts as existing.
            ObjectQuery servquery = new ObjectQuery("select name from Win32_Service where name = '" + EscapeWqlValue(serviceName) + "'");
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, servquery))
            {
                if (searcher.Get().Count > 0)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// 转义WQL字符串值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeWqlValue(string value)
        {
            // Null or empty input becomes "", which matches no service name.
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            // Backslashes are doubled before quotes are escaped, so the backslash added for a
            // quote is not doubled again. For example, a'b\c becomes a\'b\\c inside the quoted
            // literal.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// 得到Sqlserver实例
        /// </summary>
        /// <returns></returns>
        public static string SqlServerInstalledInstances(DetectorClass deteClass = DetectorClass.Local)
        {
            object obj;
            if (deteClass == DetectorClass.Local)
            {
                obj = RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine, "SOFTWARE\\Microsoft\\Microsoft SQL Server", "InstalledInstances");
            }
            else
            {
                obj = RegistryHelper.GetRemoteRegistryValue(RegistryHive.LocalMachine, "SOFTWARE\\Microsoft\\Microsoft SQL Server", "InstalledInstances", RegistryValueKind.String, deteClass);
            }

            // Locally a multi-string value comes back as string[], which is joined with commas, so
            // {"A","B"} gives "A,B". A remote read asks for a String kind, so its result goes
            // straight through ToString.
            if (obj.GetType().Name == "String[]")
            {
                return string.Join(",", obj as string[]);
            }
            return obj.ToString();
        }

        /// <summary>
        /// 得到Sqlserver版本
        /// </summary>
        /// <returns></returns>
        public static string SqlServerVesion(DetectorClass deteClass = DetectorClass.Local)
        {
            if (deteClass == DetectorClass.Local)
            {
                return RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine, "SOFTWARE\\Microsoft\\Microsoft SQL Server\\SharedManagementObjects\\CurrentVersion", "Version").ToString();
            }
            else
            {
                return RegistryHelper.GetRemoteRegistryValue(RegistryHive.LocalMachine, "SOFTWARE\\Microsoft\\Microsoft SQL Server\\SharedManagementObjects\\CurrentVersion", "Version", RegistryValueKind.String, deteClass).ToString();
            }
        }

        #endregion
        #region 服务管理
        /// <summary>
        /// 取得启动方式
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static string GetServiceStartMode(string serviceName, DetectorClass deteClass = DetectorClass.Local)
        {
            ManagementObject moService = GetServiceInstance(serviceName, deteClass);
            if (moService == null)
            {
                return "";
            }
            // The mode is lower-cased so callers compare against forms such as "auto", "manual" or
            // "disabled".
            return moService["StartMode"].ToString().ToLower();
        }

        /// <summary>
        /// 启动Winodws服务
        /// </summary>
        /// <param name="moService"></param>
        /// <returns></returns>
        public static bool StartService(ManagementObject moService)
        {
            bool serviceStatus = false;
            lock (objectLock)
            {
                // A null service returns false inside the lock without trying anything.
                if (moService == null)
                {
                    return serviceStatus;
                }
                bool isSetStartMode = true;
                string startType = moService["StartMode"].ToString().ToLower();
                //判断启动方式不是自动的则设置为自动启动方式
                if (startType == "manual" || startType == "disabled")
                {
                    // A manual or disabled service is switched to Automatic first. A non-zero
                    // ReturnValue from ChangeStartMode stops the method before any start attempt
                    // and it returns false.
                    ManagementBaseObject inParams = moService.GetMethodParameters("ChangeStartMode");
                    inParams["StartMode"] = "Automatic";
                    if (moService.InvokeMethod("ChangeStartMode", inParams, null)["ReturnValue"].ToString() != "0")
                    {
                        isSetStartMode = false;
                    };
                }

                if (!isSetStartMode)
                {
                    return serviceStatus;
                }
                string serviceState = moService["State"].ToString().ToLower();
                string MethodName = "";
                // A paused service is resumed; a stopped service, or one in any other state, is
                // sent StartService.
                switch (serviceState)
                {
                    case "paused":
                        MethodName = "ResumeService";
                        break;
                    case "stopped":
                        MethodName = "StartService";
                        break;
                    default:
                        MethodName = "StartService";
                        break;
                }
                // Success means the WMI method returned ReturnValue 0. Any other code leaves the
                // result false.
                if (moService.InvokeMethod(MethodName, null, null)["ReturnValue"].ToString() == "0")
                {
                    serviceStatus = true;
                }
            }
            return serviceStatus;
        }

        /// <summary>
        /// 启动Winodws服务
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static bool StartService(string serviceName, DetectorClass deteClass = DetectorClass.Local)
        {
            // The service is looked up first. An unknown name yields null, and the overload above
            // then returns false.
            return StartService(GetServiceInstance(serviceName, deteClass));
        }
        #endregion
    }
}
