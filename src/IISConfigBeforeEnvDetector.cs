/*
 * Checks and repairs a group of IIS settings on the local machine by delegating to three other
 * detectors in turn: ISAPI/CGI mappings, ASP parent paths and ASP.NET permissions. Check runs each
 * sub-check; Repair runs each sub-check and repairs only the ones that failed. In both, a failing
 * sub-result clears the overall IsSuccessful and contributes its messages, while the remaining
 * steps still run. A missing IIS ends either method early with a completed but unsuccessful
 * result, and any exception is logged and replaces the messages with an error text. The file also
 * holds registry-driven IIS version helpers for the pool 32-bit flag and a private ASP.NET
 * script-map version check over configured sites.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Text;

namespace K3CloudAssistant.Common
{
   /// <summary>
   /// Has no fields of its own, so every Check or Repair call builds fresh sub-detectors and keeps
   /// no state between calls.
   /// </summary>
   public class IISConfigBeforeEnvDetector:AbstractEnvDetector
    {
        /// <summary>
        /// Keeps the base defaults, then sets the image key for this detector.
        /// </summary>
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            this.sImg = "IISConfig";
        }
        /// <summary>
        /// 检查IIS组件设置
        /// </summary>
        public override WorkResult Check(List<EnvDetectorClass> deteClass)
        {
            WorkResult wr = new WorkResult();
            try
            {

                // IsSuccessful is set true at the start, so only a failing sub-check below can
                // clear it.
                wr.IsSuccessful = true;
                // Without IIS the method returns at once with both a message and an ErrorMessage.
                // WorkStatus true tells the caller that the check itself completed.
                if (!IISHelper.IsIISInstalled(DetectorClass.Local))
                {
                    wr.WorkStatus = true;
                    wr.IsSuccessful = false;
                    wr.Message.Add("IIS未开启无法检测");
                    wr.ErrorMessage = "IIS未开启";
                    return wr;
                }
                // The list handed to every sub-detector names only the web server class; the
                // incoming deteClass is not passed on.
                List<EnvDetectorClass> listDeteClass = new List<EnvDetectorClass>() { EnvDetectorClass.WEBServer };

                //----------------------------------------------
                //检测应用程序映射isapi+cgi
                IsapiCgiEnvDetector cIsapi = new IsapiCgiEnvDetector();
                // The order is ISAPI/CGI, then parent paths, then permissions. Unlike
                // IISConfigAfterEnvDetector.Repair, there is no 32-bit pool step here.
                WorkResult cIsapiWR = cIsapi.Check(listDeteClass);
                if (!cIsapiWR.IsSuccessful)
                {
                    wr.IsSuccessful = false;
                    // Messages are appended only on failure, so passing sub-checks contribute
                    // nothing to the combined message list.
                    wr.Message.AddRange(cIsapiWR.Message);
                }


                //检测ASP父路径
                AspParentPathsEnvDetector cParentPath = new AspParentPathsEnvDetector();
                WorkResult parentPathWR = cParentPath.Check(listDeteClass);
                if (!parentPathWR.IsSuccessful)
                {
                    wr.IsSuccessful = false;
                    wr.Message.AddRange(parentPathWR.Message);
                }
                //检测 NET4.0权限
                AspNetPermissionEnvDetector cPermission = new AspNetPermissionEnvDetector();
                WorkResult pPermissionWR = cPermission.Check(listDeteClass);
                if (!pPermissionWR.IsSuccessful)
                {
                    wr.IsSuccessful = false;
                    wr.Message.AddRange(pPermissionWR.Message);
                }
                //---------------------------------------------

                wr.WorkStatus = true;
            }
            catch (Exception exc)
            {
                LogHelper.Error("IISConfigEnvDetector->Check", exc);
                // Any exception, including one from a sub-detector, skips the remaining checks and
                // discards the messages gathered so far.
                wr.Message.Clear();
                wr.IsSuccessful = false;
                wr.WorkStatus = false;
                wr.ErrorMessage = "检查IIS设置项发生错误:" + exc.ToString();
            }
            return wr;
        }
        /// <summary>
        /// 修复IIS组件设置
        /// </summary>
        public override WorkResult Repair(List<EnvDetectorClass> deteClass)
        {
            WorkResult wr = new WorkResult();
            try
            {

                wr.Message.Clear();
                // The result starts successful; only a repair that still fails after a failed
                // check clears it.
                wr.IsSuccessful = true;
                // Unlike Check, this early return sets no ErrorMessage, only a message line.
                if (!IISHelper.IsIISInstalled(DetectorClass.Local))
                {
                    wr.WorkStatus = true;
                    wr.IsSuccessful = false;
                    wr.Message.Add("IIS未开启,无法修复");
                    return wr;
                }
               List<EnvDetectorClass> listDeteClass = new List<EnvDetectorClass>() { EnvDetectorClass.WEBServer };

                //------------------------------------
                //修复isapi+cgi
                IsapiCgiEnvDetector cIsapi = new IsapiCgiEnvDetector();
                // Each setting is checked first and repaired only when the check fails, so
                // settings that are already correct are not rewritten and their check messages are
                // discarded.
                WorkResult cIsapiWR = cIsapi.Check(listDeteClass);
                if (!cIsapiWR.IsSuccessful)
                {
                    cIsapiWR = cIsapi.Repair(listDeteClass);
                    if (!cIsapiWR.IsSuccessful)
                    {
                        wr.IsSuccessful = false;
                        // Only messages from a repair that itself failed are kept; a successful
                        // repair leaves no trace in wr.
                        wr.Message.AddRange(cIsapiWR.Message);
                    }
                }


                //修复ASP父路径
                AspParentPathsEnvDetector cParentPath = new AspParentPathsEnvDetector();
                // Parent paths follow the same check-then-repair pattern and run whether or not
                // the ISAPI/CGI step succeeded.
                WorkResult parentPathWR = cParentPath.Check(listDeteClass);
                if (!parentPathWR.IsSuccessful)
                {
                    parentPathWR = cParentPath.Repair(listDeteClass);
                    if (!parentPathWR.IsSuccessful)
                    {
                        wr.IsSuccessful = false;
                        wr.Message.AddRange(parentPathWR.Message);
                    }
                }
                //修复 .NET4.0权限
                AspNetPermissionEnvDetector cPermission = new AspNetPermissionEnvDetector();
                WorkResult pPermissionWR = cPermission.Check(listDeteClass);
                if (!pPermissionWR.IsSuccessful)
                {
                    // The permissions step is last, so a failure here adds its messages after any
                    // from the two earlier steps.
                    pPermissionWR = cPermission.Repair(listDeteClass);
                    if (!pPermissionWR.IsSuccessful)
                    {
                        wr.IsSuccessful = false;
                        wr.Message.AddRange(pPermissionWR.Message);
                    }

                }
                //-------------------------------
                

                wr.WorkStatus = true;
            }
            catch (Exception exc)
            {
                // An exception from any sub-detector aborts the remaining steps, is logged, and
                // replaces the collected messages with the exception text.
                LogHelper.Error("IISConfigEnvDetector->Repair:", exc);
                wr.Message.Clear();
                wr.IsSuccessful = false;
                wr.WorkStatus = false;
                wr.ErrorMessage = "修复IIS设置项发生错误:" + exc.ToString();
            }
            return wr;
        }

        #region 私有静态方法
        /// <summary>
        /// Reads MajorVersion and MinorVersion from HKLM InetStp and combines them; for example, 7
        /// and 5 yield 7.5, which the dispatchers below send to the ServerManager route.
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
        /// Looks the pool up by name in ServerManager, throws ApplicationException when it is
        /// absent, and commits the flag change.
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
        /// Performs the same lookup but only returns the current flag; nothing is committed.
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
        /// Writes the flag through the pool's ADSI path on the named server, then commits.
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
        /// Reads the flag through ADSI; a missing value converts to false.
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
        /// Major version 6 reads over ADSI and 7 reads over ServerManager; any other version
        /// returns false without opening the pool.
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
        /// Anything other than major version 6 is routed to ServerManager, so an unknown version is
        /// not rejected here.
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
            // The final message list is copied to WrMessage only once, after both the try and the
            // catch, so every exit path fills the out parameter.
            List<string> message = new List<string>();
            WrMessage = new List<string>();
            bool isSuccessful = true;
            List<string> have1 = new List<string>(),
                have2 = new List<string>();

            bool have = false;
            DirectoryEntry destEntry = null;
            object[] scrits = new object[] { };

            // msg1 is formatted with the joined site list and the expected version; msg2 is
            // formatted with the joined keys that have no configured value.
            string msg1 = ResManager.LoadKDString("站点 [{0}] 的ASP.NET版本没有设置为 [{1}]，需要修复。", "013004050789", SubSystemType.Tools);
            string msg2 = ResManager.LoadKDString("K/3站点 [{0}] 不存在。", "013004050790", SubSystemType.Tools);

            // These builders hold comma-separated lists: no for keys with no configured value, v1
            // and v2 for wrong-version sites grouped by the expected version, and siteNo for
            // configured sites that IIS did not return.
            StringBuilder no = new StringBuilder();
            StringBuilder v1 = new StringBuilder();
            StringBuilder v2 = new StringBuilder();
            StringBuilder siteNo = new StringBuilder();

            List<string> siteNames = new List<string>();
            Dictionary<string, string> webNames = new Dictionary<string, string>();

            try
            {
                // A missing .NET 2.0 adds two lines and marks failure, but the per-site scan still
                // runs.
                if (!SystemInfoHelper.IsDotNetFxInstalled(FrameworkVersion.Fx20, DetectorClass.Local))
                {
                    message.Add(".NET Framework v2.0.50727未安装。");
                    message.Add("请先安装Microsoft .NET Framework v2.0.50727再检测站点的ASP.NET的版本。");
                    isSuccessful = false;
                }

                // Five fixed keys are each mapped to the site name read for them from the
                // registry; an empty value lands in no.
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
                        // have is cleared for each site so that a mismatch on one site does not
                        // carry over to the next.
                        have = false;

                        destEntry = IISHelper.GetIISWebSite(siteValue, DetectorClass.Local);
                        string netVersion = "";
                        if (destEntry != null)
                        {
                            scrits = (object[])destEntry.Properties["ScriptMaps"].Value;

                            // Chooses the expected runtime for the key; keys not listed fall back
                            // to v2.0.50727.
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

                            // Stops at the first script map that mentions aspnet_isapi.dll. For
                            // example, a lowercased entry containing v1.1.4322 for a site
                            // expecting v2.0.50727 sets have, while a site without any such entry
                            // counts as correct.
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

                            if (have)
                            {
                                // The site name goes into the v2 or v1 group according to the
                                // expected version, so each group becomes one message naming that
                                // version.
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

                // Each Remove strips the trailing ", " before formatting; for example, "K3CRMSite,
                // " becomes "K3CRMSite".
                if (no.Length > 0)
                {
                    message.Add(string.Format(msg2, no.Remove(no.Length - 2, 2).ToString()));
                    isSuccessful = false;
                }

                // Wrong-version groups only add messages and leave isSuccessful as it was.
                if (v1.Length > 0)
                {
                    message.Add(string.Format(msg1, v1.Remove(v1.Length - 2, 2).ToString(), "v1.1.4322"));
                }
                if (v2.Length > 0)
                {
                    message.Add(string.Format(msg1, v2.Remove(v2.Length - 2, 2).ToString(), "v2.0.50727"));
                }

                // For a non-local target, sites that could not be fetched override all other
                // findings with a single lookup-failure message and mark failure.
                if (siteNo.Length > 0 && !ConfigInfo.IsLocalHost)
                {
                    message.Clear();
                    message.Add(string.Format(ResManager.LoadKDString("获取K/3站点 [{0}] 失败，可能原因：站点不存在或者本机和检测的目标机器没有登录到同一域中。", "013004051776", SubSystemType.Tools), siteNo.Remove(siteNo.Length - 2, 2).ToString()));
                    isSuccessful = false;
                }

                // An empty message list means nothing was flagged, so a confirmation line is added
                // and the result is reset to true.
                if (message.Count == 0)
                {
                    message.Add(ResManager.LoadKDString("K/3所有站点的ASP.NET版本设置都正确。", "013004050792", SubSystemType.Tools));
                    isSuccessful = true;
                }
            }
            catch (Exception)
            {
                // Any exception replaces everything collected with a single generic failure line
                // and returns false.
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
