/*
 * Repairs a group of IIS settings on the local machine by chaining other detectors. On a 64-bit OS
 * it checks the 32-bit pool flag and repairs it only when that check fails. It then calls Repair
 * directly on the ASP parent-path, ISAPI/CGI and ASP.NET permission detectors. Each sub-result
 * that reports failure clears the overall IsSuccessful and appends its messages, but the later
 * steps still run. The file also holds registry-based IIS version helpers for the pool flag, and a
 * private routine that compares the ASP.NET script map of several configured sites against an
 * expected runtime version and builds the resulting messages.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Text;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// IIS组件设置检测器
    /// </summary>
    public class IISConfigAfterEnvDetector : AbstractEnvDetector
    {
        /// <summary>
        /// 修复IIS组件设置
        /// </summary>
        public override WorkResult Repair(List<EnvDetectorClass> deteClass)
        {
            // This method only ever assigns false to IsSuccessful, so a run in which no step fails
            // returns whatever value WorkResult starts with.
            WorkResult wr = new WorkResult();
            try
            {
                if (!IISHelper.IsIISInstalled(DetectorClass.Local))
                {
                    wr.WorkStatus = true;
                    wr.IsSuccessful = false;
                    wr.Message.Add("IIS未开启,无法修复");
                    return wr;
                }
                // Every sub-detector receives this same one-element list naming the web server
                // class, not the deteClass passed in.
                List<EnvDetectorClass> listConpy = new List<EnvDetectorClass>() { EnvDetectorClass.WEBServer };
                //检测、修复 应用程序池 32位兼容设置
                if (WindowsHelper.GetWindowsBits() != WindowsHelper.WindowsBits.OS32Bits)
                {
                    // On 64-bit the pool flag is checked first and repaired only if the check
                    // fails, whereas the steps below call Repair unconditionally.
                    IISApp32BitEnvDetector cApp32 = new IISApp32BitEnvDetector();
                    WorkResult cApp32WR = cApp32.Check(listConpy);
                    if (!cApp32WR.IsSuccessful)
                    {
                        cApp32WR = cApp32.Repair(listConpy);
                        if (!cApp32WR.IsSuccessful)
                        {
                            wr.IsSuccessful = false;
                            // Only the repair's messages are kept; the check's messages are never
                            // copied into wr.
                            wr.Message.AddRange(cApp32WR.Message);
                        }
                    }
                }

                //修复 ASP父路径设置
                AspParentPathsEnvDetector cParentPath = new AspParentPathsEnvDetector();
                // Parent paths, ISAPI/CGI and permissions are repaired in this fixed order. A
                // failed result from one does not stop the next; only an exception leaves the try
                // block.
                WorkResult parentPathWR = cParentPath.Repair(listConpy);
                if (!parentPathWR.IsSuccessful)
                {
                    wr.IsSuccessful = false;
                    wr.Message.AddRange(parentPathWR.Message);
                }

                IsapiCgiEnvDetector cIsapi = new IsapiCgiEnvDetector();
                WorkResult cIsapiWR = cIsapi.Repair(listConpy);
                if (!cIsapiWR.IsSuccessful)
                {
                    wr.IsSuccessful = false;
                    wr.Message.AddRange(cIsapiWR.Message);
                }

                AspNetPermissionEnvDetector cPermission = new AspNetPermissionEnvDetector();
                WorkResult pPermissionWR = cPermission.Repair(listConpy);
                if (!pPermissionWR.IsSuccessful)
                {
                    wr.IsSuccessful = false;
                    wr.Message.AddRange(pPermissionWR.Message);
                }

                // WorkStatus true means every step ran without throwing, however many of them
                // reported failure.
                wr.WorkStatus = true;
            }
            catch (Exception exc)
            {
                LogHelper.Error("IISConfigEnvDetector->Repair:", exc);
                // Any exception, including one thrown inside a sub-detector, discards the messages
                // already collected from earlier steps.
                wr.Message.Clear();
                wr.IsSuccessful = false;
                wr.WorkStatus = false;
                wr.ErrorMessage = "修复IIS设置项发生错误:" + exc.ToString();
            }
            return wr;
        }

        #region 私有静态方法
        /// <summary>
        /// Builds a Version from the MajorVersion and MinorVersion values under HKLM InetStp; for
        /// example, 6 and 0 give 6.0, which sends callers down the ADSI route.
        /// </summary>
        private static Version GetIISVerion()
        {
            using (var iis = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
              @"Software\Microsoft\InetStp"))
            {
                var majorVersion = (int)iis.GetValue("MajorVersion");
                var minorVersion = (int)iis.GetValue("MinorVersion");

                return new Version(majorVersion, minorVersion);
            }
        }

        /// <summary>
        /// Looks the pool up by name through ServerManager and throws ApplicationException if no
        /// pool has that name. CommitChanges then persists the flag to the IIS configuration.
        /// </summary>
        private static void Enable32BitAppOnWin64IIS7(string appPoolName)
        {
            Console.Out.WriteLine("Setting Enable32BitAppOnWin64 for {0} (IIS7)", appPoolName);
            using (var serverManager = new Microsoft.Web.Administration.ServerManager())
            {
                var appPool = serverManager.ApplicationPools[appPoolName];
                if (appPool == null)
                {
                    throw new ApplicationException(string.Format("The pool {0} does not exist", appPoolName));
                }
                appPool.Enable32BitAppOnWin64 = true;
                serverManager.CommitChanges();
            }
        }

        /// <summary>
        /// Uses the same lookup as the enabling helper but only reads the flag, so nothing is
        /// committed.
        /// </summary>
        private static bool Get32BitAppOnWin64IIS7(string appPoolName)
        {
            Console.Out.WriteLine("Setting Enable32BitAppOnWin64 for {0} (IIS7)", appPoolName);
            using (var serverManager = new Microsoft.Web.Administration.ServerManager())
            {
                var appPool = serverManager.ApplicationPools[appPoolName];
                if (appPool == null)
                {
                    throw new ApplicationException(string.Format("The pool {0} does not exist", appPoolName));
                }
                return appPool.Enable32BitAppOnWin64;
            }
        }

        /// <summary>
        /// Writes the flag on the pool's ADSI path for the given server and commits it.
        /// </summary>
        private static void Enable32BitAppOnWin64IIS6(string serverName, string appPoolName)
        {
            Console.Out.WriteLine("Setting Enable32BitAppOnWin64 for IIS6");
            using (var appPool = new DirectoryEntry(string.Format("IIS://{0}/W3SVC/AppPools/{1}", serverName, appPoolName)))
            {
                appPool.Properties["Enable32BitAppOnWin64"].Value = true;
                appPool.CommitChanges();
            }
        }

        /// <summary>
        /// Reads the flag over ADSI; a null value converts to false.
        /// </summary>
        private static bool Get32BitAppOnWin64IIS6(string serverName, string appPoolName)
        {
            Console.Out.WriteLine("Setting Enable32BitAppOnWin64 for IIS6");
            using (var appPool = new DirectoryEntry(string.Format("IIS://{0}/W3SVC/AppPools/{1}", serverName, appPoolName)))
            {
                return Convert.ToBoolean(appPool.Properties["Enable32BitAppOnWin64"].Value);
            }
        }
        #endregion 私有静态方法
        #region 静态方法
        /// <summary>
        /// Only major versions 6 and 7 are read. Any other version returns false, so false can mean
        /// either disabled or unsupported.
        /// </summary>
        public static bool Get32BitAppOnWin64(string serverName, string appPoolName)
        {
            var iisVer = GetIISVerion();
            Console.Out.WriteLine("IIS-Version: {0}", iisVer);

            if (iisVer.Major == 6)
            {
                return Get32BitAppOnWin64IIS6(serverName, appPoolName);
            }
            else if (iisVer.Major == 7)
            {
                return Get32BitAppOnWin64IIS7(appPoolName);
            }

            return false;

        }
        /// <summary>
        /// Every major version other than 6, including 8 and later, goes through ServerManager, so
        /// this method never throws for an unknown version.
        /// </summary>
        public static void Enable32BitAppOnWin64(string serverName, string appPoolName)
        {
            var iisVer = GetIISVerion();
            Console.Out.WriteLine("IIS-Version: {0}", iisVer);

            if (iisVer.Major == 6)
            {
                Enable32BitAppOnWin64IIS6(serverName, appPoolName);
            }
            else
            {
                Enable32BitAppOnWin64IIS7(appPoolName);
            }
        }
        #endregion 静态方法


        #region 扩展接口

        /// <summary>
        /// 检查每个站点的ASP.NET版本是否正确
        /// </summary>
        private bool CheckAppNetVersion(out List<string> WrMessage)
        {
            // message collects the user-facing lines and is copied into WrMessage only at the end.
            // The out list therefore receives exactly what the last branch left, including after
            // an exception.
            List<string> message = new List<string>();
            WrMessage = new List<string>();
            bool isSuccessful = true;
            List<string> have1 = new List<string>(),
                have2 = new List<string>();

            bool have = false;
            DirectoryEntry destEntry = null;
            object[] scrits = new object[] { };

            // msg1 takes a joined list of site names and the expected version; msg2 takes the
            // joined keys that have no configured site.
            string msg1 = ResManager.LoadKDString("站点 [{0}] 的ASP.NET版本没有设置为 [{1}]，需要修复。", "013004050789", SubSystemType.Tools);
            string msg2 = ResManager.LoadKDString("K/3站点 [{0}] 不存在。", "013004050790", SubSystemType.Tools);

            // Four builders collect comma-separated lists: no holds keys with an empty configured
            // value, v1 and v2 hold sites whose script map points at the wrong runtime, and siteNo
            // holds configured sites that IIS could not return.
            StringBuilder no = new StringBuilder();
            StringBuilder v1 = new StringBuilder();
            StringBuilder v2 = new StringBuilder();
            StringBuilder siteNo = new StringBuilder();

            List<string> siteNames = new List<string>();
            Dictionary<string, string> webNames = new Dictionary<string, string>();

            try
            {
                // A missing .NET 2.0 marks failure but does not stop the scan, so its two messages
                // appear alongside any per-site messages.
                if (!SystemInfoHelper.IsDotNetFxInstalled(FrameworkVersion.Fx20, DetectorClass.Local))
                {
                    message.Add(".NET Framework v2.0.50727未安装。");
                    message.Add("请先安装Microsoft .NET Framework v2.0.50727再检测站点的ASP.NET的版本。");
                    isSuccessful = false;
                }

                // Each fixed key is mapped to the site name read for it from the registry; an
                // empty value means that site is not configured.
                siteNames.AddRange(new string[] { "HrmsSite", "K3CRMSite", "K3HRClientSite", "K3HRServerSite", "K3NETSite" });
                foreach (string key in siteNames)
                {
                    webNames.Add(key, RegistryHelper.GetKDWebConfigValue(key, DetectorClass.Local));
                }

                string siteValue = "";

                foreach (string key in webNames.Keys)
                {
                    siteValue = webNames[key];
                    if (siteValue.Length > 0)
                    {
                        // have is reset for each site and becomes true only when a script map
                        // mentions aspnet_isapi.dll without the expected version.
                        have = false;

                        destEntry = IISHelper.GetIISWebSite(siteValue, DetectorClass.Local);
                        string netVersion = "";
                        if (destEntry != null)
                        {
                            scrits = (object[])destEntry.Properties["ScriptMaps"].Value;

                            // Maps the key to the runtime version its script map must reference.
                            // Keys not listed fall back to v2.0.50727; for example, HrmsSite
                            // expects v2.0.50727 and McSite expects v1.1.4322.
                            switch (key)
                            {
                                case "K3NETSite":
                                case "K3EBOSSite":
                                case "K3CRMSite":
                                case "K3PortalSite":
                                case "HrmsSite":
                                case "K3HRClientSite":
                                case "K3HRServerSite":
                                case "K3HRWebServiceSite":
                                    netVersion = "v2.0.50727";
                                    break;

                                case "BaseSite":
                                case "EISSite":
                                case "KDSERVICESite":
                                case "McSite":
                                    netVersion = "v1.1.4322";
                                    break;

                                default:
                                    netVersion = "v2.0.50727";
                                    break;
                            }

                            // Only the first aspnet_isapi.dll mapping is examined, after
                            // lowercasing. For example, an entry under framework\v1.1.4322 on a
                            // site expecting v2.0.50727 sets have. A site with no such mapping at
                            // all is treated as correct.
                            foreach (object scrit in scrits)
                            {
                                string scritStr = scrit.ToString().ToLower();
                                if (scritStr.IndexOf("aspnet_isapi.dll") != -1)
                                {
                                    if (scritStr.IndexOf(netVersion) >= 0)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        have = true;
                                        break;
                                    }
                                }
                            }

                            // Wrong-version sites are sorted by the version they should have, so
                            // that each version gets its own message.
                            if (have)
                            {
                                if (netVersion == "v2.0.50727")
                                {
                                    v2.Append(siteValue + ", ");
                                    have2.Add(siteValue);
                                }
                                else
                                {
                                    v1.Append(siteValue + ", ");
                                    have1.Add(siteValue);
                                }
                            }
                        }
                        else
                        {
                            siteNo.Append(siteValue + ", ");
                        }
                    }
                    else
                    {
                        no.Append(key + ", ");
                    }
                }

                // Removing the last two characters drops the trailing ", "; for example,
                // "HrmsSite, K3NETSite, " becomes "HrmsSite, K3NETSite".
                if (no.Length > 0)
                {
                    message.Add(string.Format(msg2, no.Remove(no.Length - 2, 2).ToString()));
                    isSuccessful = false;
                }

                // Wrong-version sites add messages but do not by themselves clear isSuccessful.
                if (v1.Length > 0)
                {
                    message.Add(string.Format(msg1, v1.Remove(v1.Length - 2, 2).ToString(), "v1.1.4322"));
                }
                if (v2.Length > 0)
                {
                    message.Add(string.Format(msg1, v2.Remove(v2.Length - 2, 2).ToString(), "v2.0.50727"));
                }

                // When the target is not the local host, any site IIS could not return replaces
                // every earlier message with a single lookup-failure message. On the local host
                // such sites are not reported at all.
                if (siteNo.Length > 0 && !ConfigInfo.IsLocalHost)
                {
                    message.Clear();
                    message.Add(string.Format(ResManager.LoadKDString("获取K/3站点 [{0}] 失败，可能原因：站点不存在或者本机和检测的目标机器没有登录到同一域中。", "013004051776", SubSystemType.Tools), siteNo.Remove(siteNo.Length - 2, 2).ToString()));
                    isSuccessful = false;
                }

                // If no message was produced, success is forced back to true and a confirmation
                // line is added.
                if (message.Count == 0)
                {
                    message.Add(ResManager.LoadKDString("K/3所有站点的ASP.NET版本设置都正确。", "013004050792", SubSystemType.Tools));
                    isSuccessful = true;
                }
            }
            catch (Exception)
            {
                // Any exception, such as a ScriptMaps value that is not an object array, replaces
                // all collected messages with one generic failure line.
                message.Clear();
                message.Add(ResManager.LoadKDString("检测K/3站点的ASP.NET版本失败。", "013004050793", SubSystemType.Tools));
                isSuccessful = false;
            }

            WrMessage.AddRange(message);
            return isSuccessful;
        }
        #endregion      
    }

}
