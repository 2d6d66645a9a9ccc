/*
 * Checks that each K/3 website recorded in the KD web configuration has IIS script maps pointing
 * at the expected ASP.NET runtime, and re-registers the right version for sites that do not. Check
 * reads five configuration keys and resolves each site name to its IIS entry. It scans each
 * entry's ScriptMaps for the aspnet_isapi.dll mapping and sorts mismatched sites into
 * m_lstRepairV1 or m_lstRepairV2, collecting unconfigured keys and unresolved sites for messages.
 * Repair runs aspnet_regiis on the local machine for every listed site, so it acts only on the
 * lists from the latest Check. IIS and .NET presence are tested on the local machine even when the
 * site lookups target a remote one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.DirectoryServices;

namespace K3CloudAssistant.Common.CheckPlugIn.IISCheck
{
    /// <summary>
    /// 检查应用程序.NET Framework版本设置
    /// </summary>
    public class AspNetVersionDetector : AbstractDetector
    {
        // Fields
        private DetectorClass dc;
        /// <summary>
        /// Site names whose mapping should be v1.1.4322. The list is recreated on each Check that
        /// gets past the IIS test.
        /// </summary>
        private List<string> m_lstRepairV1;
        /// <summary>
        /// Site names whose mapping should be v2.0.50727, rebuilt by Check in the same way.
        /// </summary>
        private List<string> m_lstRepairV2;


        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult result = new WorkResult();
            if (deteClass.Count > 0)
            {
                this.dc = deteClass[0];
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                {
                    this.dc = DetectorClass.Local;
                }
            }
            if (!IISHelper.IsIISInstalled(DetectorClass.Local))
            {
                result.Message.Add(ResManager.LoadKDString("目标机器中没有安装IIS，不能检测站点的ASP.NET的版本。", "013004050788", SubSystemType.Tools));
                result.IsSuccessful = false;
                base.m_repairMode = enu_RepairMode.Manual;
                result.WorkStatus = true;
                return result;
            }
            // Fresh lists mean Repair never acts on sites found by an earlier Check.
            this.m_lstRepairV1 = new List<string>();
            this.m_lstRepairV2 = new List<string>();
            bool flag = false;
            DirectoryEntry entry = null;
            object[] objArray = new object[0];
            string strDotNetWrongMsg = ResManager.LoadKDString("站点 [{0}] 的ASP.NET版本没有设置为 [{1}]，需要修复。", "013004050789", SubSystemType.Tools);
            string strSiteNoExistMsg = ResManager.LoadKDString("K/3站点 [{0}] 不存在。", "013004050790", SubSystemType.Tools);
            string strSiteNotGottenMsg = ResManager.LoadKDString("获取K/3站点 [{0}] 失败，可能原因：站点不存在或者本机和检测的目标机器没有登录到同一域中。", "013004051776", SubSystemType.Tools);
            // The four builders collect, in order: keys with an empty config value, v2 mismatches,
            // v1 mismatches and site names that IIS could not resolve. Each entry ends in a comma
            // and a space, which is stripped before display.
            StringBuilder builder = new StringBuilder();
            StringBuilder builder2 = new StringBuilder();
            StringBuilder builder3 = new StringBuilder();
            StringBuilder builder4 = new StringBuilder();
            List<string> lstWebsites = new List<string>();
            Dictionary<string, string> dictWebsites_Value = new Dictionary<string, string>();
            try
            {
                if(!SystemInfoHelper.IsDotNetFxInstalled(FrameworkVersion.Fx20,DetectorClass.Local))
                {
                    result.Message.Add(".NET Framework v2.0.50727未安装。");
                    result.Message.Add("请先安装Microsoft .NET Framework v2.0.50727再检测站点的ASP.NET的版本。");
                    base.m_repairMode = enu_RepairMode.Manual;
                    result.IsSuccessful = false;
                    result.WorkStatus = true;
                    return result;
                }

                // Only these five configuration keys are examined. The fixed order sets the order
                // of names in the messages and repair lists.
                lstWebsites.AddRange(new string[] { "HrmsSite", "K3CRMSite", "K3HRClientSite", "K3HRServerSite", "K3NETSite" });
                foreach (string key in lstWebsites)
                {
                    // Dictionary.Add throws on a duplicate key, so each name may appear only once
                    // in lstWebsites.
                    dictWebsites_Value.Add(key, RegistryHelper.GetKDWebConfigValue(key, dc));
                }

                string siteName = "";
                foreach (string webKey in dictWebsites_Value.Keys)
                {
                    siteName = dictWebsites_Value[webKey];
                    // An empty config value means the site is not configured. Its key, not a site
                    // name, goes into the missing-site message.
                    if (siteName.Length > 0)
                    {
                        // flag is reset for each site and becomes true only when a mismatch is
                        // found below.
                        flag = false;
                        entry = IISHelper.GetIISWebSite(siteName, dc);
                        string versionStr = "";
                        if (entry != null)
                        {
                            // ScriptMaps is cast directly to object[]. A missing or differently
                            // typed value throws into the catch, and that ends the whole check.
                            objArray = (object[])entry.Properties["ScriptMaps"].Value;
                            // Keys in the first group expect v2.0.50727 and those in the second
                            // expect v1.1.4322. Any other key falls back to v2.0.50727.
                            switch (webKey)
                            {
                                case "K3NETSite":
                                case "K3EBOSSite":
                                case "K3CRMSite":
                                case "K3PortalSite":
                                case "HrmsSite":
                                case "K3HRClientSite":
                                case "K3HRServerSite":
                                case "K3HRWebServiceSite":
                                    versionStr = "v2.0.50727";
                                    break;

                                case "BaseSite":
                                case "EISSite":
                                case "KDSERVICESite":
                                case "McSite":
                                    versionStr = "v1.1.4322";
                                    break;
                                default:
                                    versionStr = "v2.0.50727";
                                    break;
                            }
                            foreach (object obj2 in objArray)
                            {
                                string str5 = obj2.ToString().ToLower();
                                // Only the first script map that mentions aspnet_isapi.dll decides
                                // the outcome, and a site with no such entry is never flagged. For
                                // example, a map holding \v1.1.4322\aspnet_isapi.dll on a site
                                // that expects v2.0.50727 sets flag.
                                if (str5.IndexOf("aspnet_isapi.dll") != -1)
                                {
                                    if (str5.IndexOf(versionStr) >= 0)
                                    {
                                        break;
                                    }
                                    flag = true;
                                    break;
                                }
                            }
                            if (flag)
                            {
                                if (versionStr == "v2.0.50727")
                                {
                                    builder2.Append(siteName + ", ");
                                    this.m_lstRepairV2.Add(siteName);

                                }
                                else
                                {
                                    builder3.Append(siteName + ", ");
                                    this.m_lstRepairV1.Add(siteName);
                                }
                            }
                        }
                        else
                        {
                            builder4.Append(siteName + ", ");
                        }
                    }
                    else
                    {
                        builder.Append(webKey + ", ");
                    }
                }
                if (builder.Length > 0)
                {
                    base.m_repairMode = enu_RepairMode.Manual;
                    // Remove(Length - 2, 2) strips the trailing separator. For example, HrmsSite,
                    // K3CRMSite, becomes HrmsSite, K3CRMSite.
                    result.Message.Add(string.Format(strSiteNoExistMsg, builder.Remove(builder.Length - 2, 2).ToString()));
                    result.IsSuccessful = false;
                }
                if (builder3.Length > 0)
                {
                    result.Message.Add(string.Format(strDotNetWrongMsg, builder3.Remove(builder3.Length - 2, 2).ToString(), "v1.1.4322"));
                }
                if (builder2.Length > 0)
                {
                    result.Message.Add(string.Format(strDotNetWrongMsg, builder2.Remove(builder2.Length - 2, 2).ToString(), "v2.0.50727"));
                }
                // Auto replaces the Manual set above whenever any site can be re-registered, even
                // if some keys were unconfigured.
                if (this.m_lstRepairV1.Count > 0 || this.m_lstRepairV2.Count > 0)
                {
                    base.m_repairMode = enu_RepairMode.Auto;

                }
                //V1.0.2.0123 对于站点没有获取到的情况，只有远程检测才需要此提示
                if (builder4.Length > 0&&!ConfigInfo.IsLocalHost)
                {
                    // This test uses ConfigInfo.IsLocalHost rather than dc. On a remote check,
                    // unresolved sites wipe all earlier messages and force Manual. On a local one
                    // they add no message at all.
                    result.Message.Clear();
                    result.Message.Add(string.Format(strSiteNotGottenMsg, builder4.Remove(builder4.Length - 2,2).ToString()));
                    result.WorkStatus = true;
                    base.m_repairMode = enu_RepairMode.Manual;
                }

                // IsSuccessful is set to true only here, when no message was added by any branch
                // above.
                if (result.Message.Count == 0)
                {
                    result.Message.Add(ResManager.LoadKDString("K/3所有站点的ASP.NET版本设置都正确。", "013004050792", SubSystemType.Tools));
                    base.m_repairMode = enu_RepairMode.None;
                    result.IsSuccessful = true;
                }
                result.WorkStatus = true;
            }
            catch (Exception exception)
            {
                // On an exception, the partial messages gathered so far are dropped and only the
                // failure text remains.
                result.Message.Clear();

                result.Message.Add(ResManager.LoadKDString("检测K/3站点的ASP.NET版本失败。", "013004050793", SubSystemType.Tools));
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
                // The framework directory is taken from the local machine, and every aspnet_regiis
                // command below runs locally too.
                string str = SystemInfoHelper.GetDotnetFrameworkPath(DetectorClass.Local);
                // IsSuccessful starts true and is set false only when a required framework is
                // missing. The command lines' own outcomes are not inspected.
                result.IsSuccessful = true;
                if (this.m_lstRepairV2.Count > 0)
                {
                    if (!SystemInfoHelper.IsDotNetFxInstalled(FrameworkVersion.Fx20, DetectorClass.Local))
                    {
                        result.Message.Add(ResManager.LoadKDString("没有安装Microsoft .NET Framework v2.0.50727，请先手工安装后再修复。", "013004050794", SubSystemType.Tools));
                        result.IsSuccessful = false;
                    }
                    else
                    {
                        string siteName = "";
                        // If the framework is installed but ASP.NET is not registered, -ir
                        // registers it first, before any site is switched.
                        if (!SystemInfoHelper.IsAspNetRegistered(FrameworkVersion.Fx20, DetectorClass.Local))
                        {
                            SystemInfoHelper.ExecuteCommandLine(str + @"v2.0.50727\aspnet_regiis.exe -ir", DetectorClass.Local);
                        }
                        // Builds a prefix ending in -s "W3SVC/1/ROOT/. Each site name has its
                        // double quotes removed and is followed by a closing quote. For example,
                        // K3NETSite gives -s "W3SVC/1/ROOT/K3NETSite".
                        string str4 = str + @"v2.0.50727\aspnet_regiis.exe -s ""W3SVC/1/ROOT/";
                        foreach (string s in this.m_lstRepairV2)
                        {
                            siteName = s;
                            SystemInfoHelper.ExecuteCommandLine(str4 + siteName.Replace("\"", "") + "\"", DetectorClass.Local);
                        }
                    }
                }
                // The v1.1.4322 list is handled the same way with its own framework directory,
                // after the v2 list.
                if (this.m_lstRepairV1.Count > 0)
                {
                    if (!SystemInfoHelper.IsDotNetFxInstalled(FrameworkVersion.Fx11, DetectorClass.Local))
                    {
                        result.Message.Add(ResManager.LoadKDString("没有安装Microsoft .NET Framework v1.1.4322，请先手工安装后再修复。", "013004050795", SubSystemType.Tools));
                        result.IsSuccessful = false;
                    }
                    else
                    {
                        string siteName = "";
                        if (!SystemInfoHelper.IsAspNetRegistered(FrameworkVersion.Fx11, DetectorClass.Local))
                        {
                            SystemInfoHelper.ExecuteCommandLine(str + @"v1.1.4322\aspnet_regiis.exe -ir", DetectorClass.Local);
                        }
                        string str5 = str + @"v1.1.4322\aspnet_regiis.exe -s ""W3SVC/1/ROOT/";
                        foreach (string str6 in this.m_lstRepairV1)
                        {
                            siteName = str6;
                            SystemInfoHelper.ExecuteCommandLine(str5 + siteName.Replace("\"", "") + "\"", DetectorClass.Local);
                        }
                    }
                }
                // The success message is added only when neither framework check added an error.
                if (result.Message.Count == 0)
                {
                    result.Message.Add(ResManager.LoadKDString("已成功修复K/3站点的ASP.NET版本。", "013004050796", SubSystemType.Tools));
                }
                result.WorkStatus = true;
            }
            catch (Exception exception)
            {
                result.Message.Add(ResManager.LoadKDString("修复K/3站点的ASP.NET版本失败。", "013004050797", SubSystemType.Tools));
                result.ErrorMessage = exception.Message;
                result.WorkStatus = false;
                result.IsSuccessful = false;
            }
            return result;
        }
    }
}
