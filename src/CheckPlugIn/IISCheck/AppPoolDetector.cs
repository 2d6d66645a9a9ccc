/*
 * Checks whether rapid-fail protection is enabled on the application pool of the K/3 base site,
 * and turns it off on request. Check resolves the target and takes the site name from the BaseSite
 * configuration value. It then finds the site's apppoolid, fetches the pool through IISHelper and
 * stores the pool entry in m_lstRepair. Repair sets RapidFailProtection to false on the first
 * stored entry and commits it, so it depends on a prior Check that found the pool.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace K3CloudAssistant.Common.CheckPlugIn.IISCheck
{
    /// <summary>
    /// 应用程序池是否"快速失败保护"检查
    /// </summary>
    public class AppPoolDetector : AbstractDetector
    {
        // Fields
        private DetectorClass dc;
        /// <summary>
        /// Pools found by Check. Entries accumulate across calls and Repair only touches the first
        /// one.
        /// </summary>
        private List<DirectoryEntry> m_lstRepair = new List<DirectoryEntry>();


        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult result = new WorkResult();
            if (deteClass.Count > 0)
            {
                // Only deteClass[0] matters, and a local-host config for it switches the target to
                // DetectorClass.Local.
                this.dc = deteClass[0];
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                {
                    this.dc = DetectorClass.Local;
                }
            }
            if (!IISHelper.IsIISInstalled(this.dc))
            {
                result.Message.Add("IIS是否禁用了“快速失败保护”检测失败。");
                result.Message.Add(ResManager.LoadKDString("目标机器中没有安装IIS，不能检测K/3站点的设置。", "013004050804", SubSystemType.Tools));
                result.IsSuccessful = false;
                base.m_repairMode = enu_RepairMode.Manual;
                // The missing-IIS result marks WorkStatus true, so it is reported as a completed
                // check that found a problem.
                result.WorkStatus = true;
                return result;
            }
            try
            {

                // The site name is read from the target's BaseSite configuration value and
                // resolved to an IIS entry on the same target.
                DirectoryEntry baseSiteDE = IISHelper.GetIISWebSite(RegistryHelper.GetKDWebConfigValue("BaseSite", dc),dc);
                PropertyCollection properties = null;
                string applicationPool = "";
                if (baseSiteDE != null)
                {
                    properties = baseSiteDE.Properties;
                    if (properties.Contains("apppoolid"))
                    {
                        applicationPool = properties["apppoolid"][0].ToString();
                    }
                }
                else
                {
                    result.Message.Add("K/3站点未找到或未安装K/3。");
                    result.IsSuccessful = false;
                    result.WorkStatus = true;
                    base.m_repairMode = enu_RepairMode.Manual;
                    return result;
                }
                // Manual stays the repair mode for the early return when the pool cannot be found.
                base.m_repairMode = enu_RepairMode.Manual;
                DirectoryEntry entry2 = IISHelper.GetIISWebAppPools(applicationPool, this.dc);
                if (entry2 == null)
                {
                    result.Message.Add(string.Format("K/3站点设置的应用池[{0}]未能找到，请检查K/3站点设置。", applicationPool));
                    result.IsSuccessful = false;
                    base.m_repairMode = enu_RepairMode.Manual;
                    return result;
                }
                // The pool is stored before the property test, so Repair has an entry whether or
                // not protection is on.
                this.m_lstRepair.Add(entry2);
                // The value is compared as lower-cased text, so true in any casing counts as
                // enabled and any other value passes. A missing property throws into the catch.
                if (entry2.Properties["RapidFailProtection"][0].ToString().ToLower() == "true")
                {
                    result.Message.Add("IIS启用了“快速失败保护”，建议禁用。");
                    result.IsSuccessful = false;
                    base.m_repairMode = enu_RepairMode.Auto;

                }
                else
                {
                    result.Message.Add("IIS已禁用“快速失败保护”。");
                    result.IsSuccessful = true;
                    base.m_repairMode = enu_RepairMode.None;

                }
                result.WorkStatus = true;
            }
            catch (Exception exception)
            {
                result.IsSuccessful = false;
                result.Message.Add("IIS是否禁用了“快速失败保护”检测失败。");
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
                // An empty list means Check never found a pool. The result fails but WorkStatus
                // stays true.
                if (this.m_lstRepair.Count > 0)
                {
                    DirectoryEntry entry = this.m_lstRepair[0];
                    // A boolean false is written here, while Check reads the value back as text.
                    entry.Properties["RapidFailProtection"][0] = false;
                    entry.CommitChanges();
                    result.Message.Add("IIS已禁用“快速失败保护”。");
                    result.IsSuccessful = true;
                }
                else
                {
                    result.Message.Add("未找到需要修复的应用程序池。");
                    result.IsSuccessful = false;
                }
                result.WorkStatus = true;
            }
            catch (Exception exception)
            {
                result.IsSuccessful = false;
                result.ErrorMessage = exception.Message;
                result.WorkStatus = false;
                result.Message.Add("IIS禁用“快速失败保护”失败。");
            }
            return result;
        }

    }
}
