/*
 * Checks that the application pool of the K/3 base site runs under NetWork Service, and sets it to
 * that identity on request. Check resolves the target, reads the site name from the KD web
 * configuration value BaseSite, and gets the site's IIS entry and its apppoolid. It then fetches
 * the pool through IISHelper and keeps the pool entry in m_lstRepair. Repair writes identity type
 * 2 to the first stored entry, so it only works after a Check that found the pool. Results go back
 * through WorkResult, and m_repairMode tells the caller whether an automatic repair applies.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace K3CloudAssistant.Common.CheckPlugIn.IISCheck
{
    /// <summary>
    /// 应用站点应用程序池的运行账号检测
    /// </summary>
    public class AppPoolAccountDetector : AbstractDetector
    {
        // Fields
        private DetectorClass dc;
        /// <summary>
        /// Pool entries collected by Check. The list grows on each successful lookup and is never
        /// cleared, and Repair uses only index 0.
        /// </summary>
        private List<DirectoryEntry> m_lstRepair = new List<DirectoryEntry>();


        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult result = new WorkResult();
            if (deteClass.Count > 0)
            {
                // The first detector class decides the target, and a local-host config turns it
                // into DetectorClass.Local.
                this.dc = deteClass[0];
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                {
                    this.dc = DetectorClass.Local;
                }
            }
            if (!IISHelper.IsIISInstalled(this.dc))
            {
                result.Message.Add("应用站点应用程序池的运行账号检测失败。");
                result.Message.Add(ResManager.LoadKDString("目标机器中没有安装IIS，不能检测K/3站点的设置。", "013004050804", SubSystemType.Tools));
                result.IsSuccessful = false;
                base.m_repairMode = enu_RepairMode.Manual;
                return result;
            }
            try
            {
                // The site name comes from the BaseSite configuration value on the target and is
                // then resolved to its IIS entry. A null entry means the site is missing or K/3 is
                // not installed.
                DirectoryEntry baseSiteDE = IISHelper.GetIISWebSite(RegistryHelper.GetKDWebConfigValue("BaseSite", dc),dc);
                PropertyCollection properties = null;
                string applicationPool = "";
                if (baseSiteDE != null)
                {
                    properties = baseSiteDE.Properties;
                    if (properties.Contains("apppoolid"))
                    {
                        // A site without apppoolid leaves applicationPool empty for the pool
                        // lookup below.
                        applicationPool = properties["apppoolid"][0].ToString();
                    }
                }
                else
                {
                    result.Message.Add("K/3站点未找到或未安装K/3。");
                    result.IsSuccessful = false;
                    // This path sets WorkStatus to true because the check ran and found no site,
                    // unlike the exception path.
                    result.WorkStatus = true;
                    base.m_repairMode = enu_RepairMode.Manual;

                    return result;
                }
                base.m_repairMode = enu_RepairMode.Manual;
                DirectoryEntry entry2 = IISHelper.GetIISWebAppPools(applicationPool,this.dc);
                if (entry2 == null)
                {
                    result.Message.Add(string.Format("K/3站点设置的应用池[{0}]未能找到，请检查K/3站点设置。", applicationPool));
                    result.IsSuccessful = false;
                    base.m_repairMode = enu_RepairMode.Manual;
                    return result;
                }
                // The pool is stored before the identity test, so Repair has an entry even when no
                // change is needed.
                this.m_lstRepair.Add(entry2);
                // The identity type is read as trimmed text from the first value of
                // AppPoolIdentityType. A missing value throws into the catch below.
                string str5 = entry2.Properties["AppPoolIdentityType"][0].ToString().Trim();
                string str6 = "";
                #region 运行账号判断
                if (str5 == "0")
                {
                    str6 = "Local System";
                }
                else if (str5 == "1")
                {
                    str6 = "Local Service";
                }
                else if (str5 == "2")
                {
                    str6 = "NetWork Service";
                }
                else
                {
                    str6 = "ApplicationPoolIdentify";
                }
                #endregion
                // Here only identity 2 (NetWork Service) passes. For example, 0 (Local System)
                // gives a failing result with repair mode Auto, while the message stays the same
                // in both branches.
                if (str5 != "2")
                {
                    result.Message.Add(string.Format("K/3站点的应用程序池的运行账号为{0}", str6));
                    result.IsSuccessful = false;
                    base.m_repairMode = enu_RepairMode.Auto;
                }
                else
                {
                    result.Message.Add(string.Format("K/3站点的应用程序池的运行账号为{0}", str6));
                    result.IsSuccessful = true;
                    base.m_repairMode = enu_RepairMode.None;

                }
                result.WorkStatus = true;
            }
            catch (Exception exception)
            {
                result.IsSuccessful = false;
                result.Message.Add("应用站点应用程序池的运行账号检测失败。");
                result.ErrorMessage = exception.Message;
                result.WorkStatus = false;
                return result;
            }
            return result;
        }

        public override WorkResult Repair(string sName)
        {
            WorkResult result = new WorkResult();
            try
            {
                // Without a stored pool the repair fails with a message, but WorkStatus is still
                // true because nothing threw.
                if (this.m_lstRepair.Count > 0)
                {
                    DirectoryEntry entry = this.m_lstRepair[0];
                    // Writes the text 2 into the first stored pool's identity type and commits it,
                    // which selects NetWork Service.
                    entry.Properties["AppPoolIdentityType"][0] = "2";
                    entry.CommitChanges();
                    result.IsSuccessful = true;
                    result.Message.Add("已成功修复应用站点应用程序池的运行账号为NetWork Service。");
                }
                else
                {
                    result.IsSuccessful = false;
                    result.Message.Add("未找到需要修复的站点。");
                }
                result.WorkStatus = true;
            }
            catch (Exception exception)
            {
                result.Message.Add("应用站点应用程序池的运行账号修复失败。");
                result.IsSuccessful = false;
                result.WorkStatus = false;
                result.ErrorMessage = exception.Message;
            }
            return result;
        }
    }

}
