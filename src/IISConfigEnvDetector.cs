/*
 * Checks and repairs a group of IIS configuration items by delegating to four sub-detectors and
 * merging their results into one WorkResult. Check runs the ISAPI/CGI, 32-bit application pool,
 * ASP parent paths and ASP.NET permission detectors in that order. The 32-bit pool detector runs
 * only when the OS is not 32-bit. Every sub-detector gets a one-entry list holding
 * EnvDetectorClass.WEBServer. Repair follows the same order but calls a sub-detector's Repair only
 * after its Check fails. Static helpers read the installed IIS version from the registry and read
 * or set Enable32BitAppOnWin64, and a private routine compares ASP.NET script maps of configured
 * sites with expected framework versions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.DirectoryServices;
using Microsoft.Win32;
using Microsoft.Web.Administration;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// Composite detector: it holds no state of its own beyond what AbstractEnvDetector provides,
    /// and creates fresh sub-detector instances on every Check or Repair call.
    /// </summary>
    public class IISConfigEnvDetector : AbstractEnvDetector
    {
        /// <summary>
        /// Runs the base defaults first and then overrides the image key, so this value is the one
        /// left in sImg.
        /// </summary>
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            this.sImg = "IISConfig";
        }

        /// <summary>
        /// Returns WorkStatus true when the whole sequence ran without throwing, and IsSuccessful
        /// false if IIS is missing or any sub-check failed. In that case Message holds the failing
        /// sub-checks' messages in execution order.
        /// </summary>
        public override WorkResult Check(List<EnvDetectorClass> deteClass)
        {
            WorkResult ret = new WorkResult();
            
            try
            {
                ret.IsSuccessful = true;
                // When IIS is absent none of the sub-detectors run. The result is "ran but failed"
                // (WorkStatus true, IsSuccessful false) with both a message and an ErrorMessage.
                if (!IISHelper.IsIISInstalled(DetectorClass.Local))
                {
                    ret.WorkStatus = true;
                    ret.IsSuccessful = false;
                    ret.Message.Add("IIS未开启无法检测");
                    ret.ErrorMessage = "IIS未开启";
                    return ret;
                }
                // The sub-detectors always receive this fixed list, whatever list the caller
                // passed in.
                List<EnvDetectorClass> deteClassParent = new List<EnvDetectorClass>();
                deteClassParent.Add(EnvDetectorClass.WEBServer);
                IsapiCgiEnvDetector edTsp = new IsapiCgiEnvDetector();
                WorkResult wrTsp = edTsp.Check(deteClassParent);
                // A failure only marks the result and appends messages. Later sub-checks still
                // run, so one call reports every failing item at once.
                if (!wrTsp.IsSuccessful)
                {
                    ret.IsSuccessful = false;
                    ret.Message.AddRange(wrTsp.Message);
                }
                // Any answer other than OS32Bits, including an unknown one, causes the 32-bit
                // application pool check to run.
                if(WindowsHelper.GetWindowsBits() != WindowsHelper.WindowsBits.OS32Bits)
                {
                    IISApp32BitEnvDetector edTsp1 = new IISApp32BitEnvDetector();
                    WorkResult wrTsp1 = edTsp1.Check(deteClassParent);
                    if (!wrTsp1.IsSuccessful)
                    {
                        ret.IsSuccessful = false;
                        ret.Message.AddRange(wrTsp1.Message);
                    }
                }
                AspParentPathsEnvDetector edTsp2 = new AspParentPathsEnvDetector();
                WorkResult wrTsp2 = edTsp2.Check(deteClassParent);
                if (!wrTsp2.IsSuccessful)
                {
                    ret.IsSuccessful = false;
                    ret.Message.AddRange(wrTsp2.Message);
                }

                AspNetPermissionEnvDetector edTsp3 = new AspNetPermissionEnvDetector();
                WorkResult wrTsp3 = edTsp3.Check(deteClassParent);
                if (!wrTsp3.IsSuccessful)
                {
                    ret.IsSuccessful = false;
                    ret.Message.AddRange(wrTsp3.Message);
                }

                // Reached only if no sub-detector threw; it marks that the whole sequence was
                // evaluated.
                ret.WorkStatus = true;
            }
            catch (Exception ex)
            {
                // Messages already gathered are discarded so the caller sees only the exception.
                // Concatenating ex uses Exception.ToString, so ErrorMessage carries the type,
                // message and stack trace.
                LogHelper.Error("IISConfigEnvDetector->Check", ex);
                ret.Message.Clear();
                ret.IsSuccessful = false;
                ret.WorkStatus = false;
                ret.ErrorMessage = "检查IIS设置项发生错误:" + ex;
            }

            return ret;
        }

        /// <summary>
        /// Check-then-repair per item. A sub-detector whose Check passes is left untouched, and
        /// messages from a repair that succeeds are not copied into the result. Only failed repairs
        /// make IsSuccessful false.
        /// </summary>
        public override WorkResult Repair(List<EnvDetectorClass> deteClass)
        {
            WorkResult ret = new WorkResult();
            try
            {
                ret.Message.Clear();
                ret.IsSuccessful = true;
                // Same early exit as Check, but only Message is set here; ErrorMessage stays at
                // its default.
                if (!IISHelper.IsIISInstalled(DetectorClass.Local))
                {
                    ret.WorkStatus = true;
                    ret.IsSuccessful = false;
                    ret.Message.Add("IIS未开启,无法修复");
                    return ret;
                }
                List<EnvDetectorClass> deteClassParent = new List<EnvDetectorClass>();
                deteClassParent.Add(EnvDetectorClass.WEBServer);
                IsapiCgiEnvDetector edTsp = new IsapiCgiEnvDetector();
                WorkResult wrTsp = edTsp.Check(deteClassParent);
                // Repair is attempted only when this sub-check fails.
                if (!wrTsp.IsSuccessful)
                {
                    WorkResult wrRepair = edTsp.Repair(deteClassParent);
                    if (!wrRepair.IsSuccessful)
                    {
                        ret.IsSuccessful = false;
                        ret.Message.AddRange(wrRepair.Message);
                    }
                }
                // Mirrors the bitness condition in Check, so Check and Repair always cover the
                // same set of items.
                if (WindowsHelper.GetWindowsBits() != WindowsHelper.WindowsBits.OS32Bits)
                {
                    IISApp32BitEnvDetector edTsp1 = new IISApp32BitEnvDetector();
                    WorkResult wrTsp1 = edTsp1.Check(deteClassParent);
                    if (!wrTsp1.IsSuccessful)
                    {
                        WorkResult wrRepair1 = edTsp1.Repair(deteClassParent);
                        if (!wrRepair1.IsSuccessful)
                        {
                            ret.IsSuccessful = false;
                            ret.Message.AddRange(wrRepair1.Message);
                        }
                    }
                }
                AspParentPathsEnvDetector edTsp2 = new AspParentPathsEnvDetector();
                WorkResult wrTsp2 = edTsp2.Check(deteClassParent);
                if (!wrTsp2.IsSuccessful)
                {
                    WorkResult wrRepair2 = edTsp2.Repair(deteClassParent);
                    if (!wrRepair2.IsSuccessful)
                    {
                        ret.IsSuccessful = false;
                        ret.Message.AddRange(wrRepair2.Message);
                    }
                }

                AspNetPermissionEnvDetector edTsp3 = new AspNetPermissionEnvDetector();
                WorkResult wrTsp3 = edTsp3.Check(deteClassParent);
                if (!wrTsp3.IsSuccessful)
                {
                    WorkResult wrRepair3 = edTsp3.Repair(deteClassParent);
                    if (!wrRepair3.IsSuccessful)
                    {
                        ret.IsSuccessful = false;
                        ret.Message.AddRange(wrRepair3.Message);
                    }
                }

                // WorkStatus true means every step ran without an exception, even if some repairs
                // reported failure.
                ret.WorkStatus = true;
            }
            catch (Exception ex)
            {
                // Same error handling as Check: partial messages are cleared and the full
                // exception text goes into ErrorMessage.
                LogHelper.Error("IISConfigEnvDetector->Repair:", ex);
                ret.Message.Clear();
                ret.IsSuccessful = false;
                ret.WorkStatus = false;
                ret.ErrorMessage = "修复IIS设置项发生错误:" + ex;
            }

            return ret;
        }

        /// <summary>
        /// Reads the MajorVersion and MinorVersion DWORDs from HKLM\Software\Microsoft\InetStp; for
        /// example Major 7 and Minor 5 give Version 7.5. If the key is absent, OpenSubKey returns
        /// null and the following GetValue call throws, so callers get an exception rather than a
        /// version.
        /// </summary>
        private static Version GetIISVerion()
        {
            using (var parameters = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\InetStp"))
            {
                var majorVersion = (int)parameters.GetValue("MajorVersion");
                var minorVersion = (int)parameters.GetValue("MinorVersion");
                return new Version(majorVersion, minorVersion);
            }
        }

        /// <summary>
        /// Uses Microsoft.Web.Administration. The pool is looked up by name, an
        /// ApplicationException is thrown if it does not exist, and the change is persisted only
        /// through CommitChanges inside the using block.
        /// </summary>
        private static void Enable32BitAppOnWin64IIS7(string appPoolName)
        {
            Console.Out.WriteLine("Setting Enable32BitAppOnWin64 for {0} (IIS7)", appPoolName);
            using (var iisManager = new ServerManager())
            {
                var appPool = iisManager.ApplicationPools[appPoolName];
                if (appPool == null)
                {
                    throw new ApplicationException(string.Format("The pool {0} does not exist", appPoolName));
                }
                appPool.Enable32BitAppOnWin64 = true;
                // Without this call the flag change would stay in the in-memory ServerManager
                // object and be lost when it is disposed.
                iisManager.CommitChanges();
            }
        }

        /// <summary>
        /// Same lookup and missing-pool exception as the setter, but it only reads the flag and
        /// commits nothing.
        /// </summary>
        private static Boolean Get32BitAppOnWin64IIS7(string appPoolName)
        {
            Console.Out.WriteLine("Setting Enable32BitAppOnWin64 for {0} (IIS7)", appPoolName);
            using (var iisManager = new ServerManager())
            {
                var appPool = iisManager.ApplicationPools[appPoolName];
                if (appPool == null)
                {
                    throw new ApplicationException(string.Format("The pool {0} does not exist", appPoolName));
                }
                return appPool.Enable32BitAppOnWin64;
            }
        }

        private static void Enable32BitAppOnWin64IIS6(string serverName, string appPoolName)
        {
            Console.Out.WriteLine("Setting Enable32BitAppOnWin64 for IIS6");
            using (
                var appPoolEntries =
                    new DirectoryEntry(string.Format("IIS://{0}/W3SVC/AppPools/{1}", serverName, appPoolName)))
            {
                appPoolEntries.Properties["Enable32BitAppOnWin64"].Value = true;
                appPoolEntries.CommitChanges();
            }
        }

        /// <summary>
        /// Reads the metabase property via ADSI. Convert.ToBoolean turns a null value into false,
        /// so an unset property reads as false.
        /// </summary>
        private static bool Get32BitAppOnWin64IIS6(string serverName, string appPoolName)
        {
            Console.Out.WriteLine("Setting Enable32BitAppOnWin64 for IIS6");
            using (
                var appPoolEntries =
                    new DirectoryEntry(string.Format("IIS://{0}/W3SVC/AppPools/{1}", serverName, appPoolName)))
            {
                return Convert.ToBoolean(appPoolEntries.Properties["Enable32BitAppOnWin64"].Value);
            }
        }

        /// <summary>
        /// Dispatches on the IIS major version: 6 queries the metabase, 7 queries ServerManager,
        /// and any other major version returns false without querying. For example, Major 6 calls
        /// the ADSI reader with serverName, while Major 8 returns false.
        /// </summary>
        public static bool Get32BitAppOnWin64(string serverName, string appPoolName)
        {
            Version version = GetIISVerion();
            Console.Out.WriteLine("IIS-Version: {0}", version);
            if (version.Major == 6)
            {
                return Get32BitAppOnWin64IIS6(serverName, appPoolName);
            }
            // The && short-circuits, so the ServerManager reader is called only when Major is
            // exactly 7.
            return version.Major == 7 && Get32BitAppOnWin64IIS7(appPoolName);
        }

        /// <summary>
        /// Only Major 6 takes the ADSI path; every other version, higher or lower, goes through
        /// ServerManager and ignores serverName.
        /// </summary>
        public static void Enable32BitAppOnWin64(string serverName, string appPoolName)
        {
            Version version = GetIISVerion();
            Console.Out.WriteLine("IIS-Version: {0}", version);
            if (version.Major == 6)
            {
                Enable32BitAppOnWin64IIS6(serverName, appPoolName);
                return;
            }
            Enable32BitAppOnWin64IIS7(appPoolName);
        }

        /// <summary>
        /// Returns whether the configured sites' ASP.NET mappings are acceptable. WrMessage
        /// receives the explanation lines, and it is filled on every path, including after an
        /// exception.
        /// </summary>
        private bool CheckAppNetVersion(out List<string> WrMessage)
        {
            WrMessage = new List<string>();
            bool retBool = true;
            List<string> msgArr = new List<string>();
            List<string> msgArr20 = new List<string>();
            List<string> msgArr11 = new List<string>();
            bool isErrAppPoolVer = false;
            DirectoryEntry desiteSet = null;
            object[] ScriptMaps = new object[0];
            // In msg, {0} takes a comma-separated site list and {1} takes the expected framework
            // version. In msg1, {0} takes the list of site keys that have no configured value.
            string msg = ResManager.LoadKDString("站点 [{0}] 的ASP.NET版本没有设置为 [{1}]，需要修复。", "013004050789", SubSystemType.Tools);
            string msg1 = ResManager.LoadKDString("K/3站点 [{0}] 不存在。", "013004050790", SubSystemType.Tools);
            // Each builder collects one kind of problem. sb holds keys with an empty configured
            // value, sb20 and sb11 hold sites mapped to the wrong version grouped by expected
            // version, and sb2 holds sites whose IIS object could not be fetched. Entries carry a
            // trailing ", " that is trimmed before formatting.
            StringBuilder sb = new StringBuilder();
            StringBuilder sb20 = new StringBuilder();
            StringBuilder sb11 = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();
            List<string> siteList = new List<string>();
            Dictionary<string, string> siteValList = new Dictionary<string, string>();
            try
            {
                // A missing .NET 2.0 adds two messages and sets false but does not stop the scan,
                // so site problems are reported as well.
                if (!SystemInfoHelper.IsDotNetFxInstalled(FrameworkVersion.Fx20, DetectorClass.Local))
                {
                    msgArr.Add(".NET Framework v2.0.50727未安装。");
                    msgArr.Add("请先安装Microsoft .NET Framework v2.0.50727再检测站点的ASP.NET的版本。");
                    retBool = false;
                }
                // These keys are looked up in the web configuration via RegistryHelper, and each
                // value is then passed to IISHelper.GetIISWebSite as the site to inspect.
                siteList.AddRange(new string[]{"HrmsSite", "K3CRMSite", "K3HRClientSite", "K3HRServerSite", "K3NETSite"});
                foreach (string key in siteList)
                {
                    siteValList.Add(key, RegistryHelper.GetKDWebConfigValue(key, DetectorClass.Local));
                }
                string siteVal = "";
                foreach (string key in siteValList.Keys)
                {
                    siteVal = siteValList[key];
                    // An empty value means no site is configured under this key. The key name
                    // itself is recorded and later reported as a nonexistent site, which forces
                    // false.
                    if (siteVal.Length > 0)
                    {
                        // Reset for every site so that one site's mismatch is not carried into the
                        // next.
                        isErrAppPoolVer = false;

                        desiteSet = IISHelper.GetIISWebSite(siteVal, DetectorClass.Local);
                        if (desiteSet != null)
                        {
                            // ScriptMaps is the metabase list of extension-to-handler mappings.
                            // Each entry is a string containing the handler DLL path, which
                            // includes the framework folder name.
                            ScriptMaps = (object[])desiteSet.Properties["ScriptMaps"].Value;
                            string iisVer = "";
                            // Picks the framework folder name expected in that site's ASP.NET
                            // handler path; keys not listed fall back to v2.0.50727.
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
                                    iisVer = "v2.0.50727";
                                    break;
                                case "BaseSite":
                                case "EISSite":
                                case "KDSERVICESite":
                                case "McSite":
                                    iisVer = "v1.1.4322";
                                    break;
                                default:
                                    iisVer = "v2.0.50727";
                                    break;
                            }
                            // Only the first mapping that mentions aspnet_isapi.dll decides the
                            // outcome. Lowercasing makes the match case-insensitive. For example,
                            // "...\framework\v1.1.4322\aspnet_isapi.dll" checked against
                            // v2.0.50727 sets the error flag. A site with no ASP.NET mapping at
                            // all is not flagged.
                            foreach (object colScriptMaps in ScriptMaps)
                            {
                                string argVal = colScriptMaps.ToString().ToLower();
                                if (argVal.IndexOf("aspnet_isapi.dll") != -1)
                                {
                                    if (argVal.IndexOf(iisVer) >= 0)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        isErrAppPoolVer = true;
                                        break;
                                    }
                                }

                            }
                            // Mismatched sites are grouped by expected version, so at most one
                            // message per version is produced.
                            if (isErrAppPoolVer)
                            {
                                if (iisVer == "v2.0.50727")
                                {
                                    sb20.Append(siteVal + ", ");
                                    msgArr20.Add(siteVal);
                                }
                                else
                                {
                                    sb11.Append(siteVal + ", ");
                                    msgArr11.Add(siteVal);
                                }
                            }
                        }
                        else
                        {
                            // The lookup returned no directory entry for this configured site.
                            sb2.Append(siteVal + ", ");
                        }
                    }
                    else
                    {
                        sb.Append(key + ", ");
                    }
                }

                // Removing the last two characters strips the trailing separator, so "HrmsSite,
                // K3NETSite, " becomes "HrmsSite, K3NETSite".
                if (sb.Length > 0)
                {
                    msgArr.Add(string.Format(msg1, sb.Remove(sb.Length - 2, 2).ToString()));
                    retBool = false;
                }
                if (sb11.Length > 0)
                {
                    msgArr.Add(string.Format(msg, sb11.Remove(sb11.Length - 2, 2).ToString(), "v1.1.4322"));
                }
                if (sb20.Length > 0)
                {
                    msgArr.Add(string.Format(msg, sb20.Remove(sb20.Length - 2, 2).ToString(), "v2.0.50727"));
                }
                // For a remote target, failed lookups replace every earlier message with a single
                // one suggesting the site is missing or the machines are not in the same domain,
                // and the result is false.
                if (sb2.Length > 0 && !ConfigInfo.IsLocalHost)
                {
                    msgArr.Clear();
                    msgArr.Add(string.Format(ResManager.LoadKDString("获取K/3站点 [{0}] 失败，可能原因：站点不存在或者本机和检测的目标机器没有登录到同一域中。", "013004051776", SubSystemType.Tools), sb2.Remove(sb2.Length - 2, 2).ToString()));
                    retBool = false;
                }
                // An empty message list means no problem was recorded, so a single "all sites
                // correct" message is added and the result is true.
                if (msgArr.Count == 0)
                {
                    msgArr.Add(ResManager.LoadKDString("K/3所有站点的ASP.NET版本设置都正确。", "013004050792", SubSystemType.Tools));
                    retBool = true;
                }
            }
            catch (Exception)
            {
                // Any exception during the scan replaces all gathered messages with one generic
                // failure message.
                msgArr.Clear();
                msgArr.Add(ResManager.LoadKDString("检测K/3站点的ASP.NET版本失败。", "013004050793", SubSystemType.Tools));
                retBool = false;
            }
            WrMessage.AddRange(msgArr);
            return retBool;
        }
    }
}
