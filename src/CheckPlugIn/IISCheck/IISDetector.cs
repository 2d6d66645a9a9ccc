/*
 * Checks the IIS settings of the K/3 Cloud web site on the target machine, and can repair them.
 * Check first picks the target, which falls back to Local when the configured target is the local
 * host. If IIS is missing it returns a manual-repair failure. Otherwise it reads the site name for
 * the single key K3CloudWebSite from the KD web config, loads that site's IIS directory entry and
 * compares AccessFlags and AuthFlags with fixed values. Entries that differ are kept in
 * m_lstRepair and the repair mode becomes Auto. Repair writes the expected values back to exactly
 * those entries, so it has to run after Check on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace K3CloudAssistant.Common.CheckPlugIn.IISCheck
{
    public class IISDetector: AbstractDetector
    {
        /// <summary>
        /// Directory entries that the last Check found wrong. The list is rebuilt only when Check
        /// gets past the IIS test; if IIS is missing, the list from an earlier run stays in place.
        /// </summary>
        private List<System.DirectoryServices.DirectoryEntry> m_lstRepair;
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult workResult = new WorkResult();
            //检测时先判断目标机器和本地环境是否一致，不一致则修复缓存信息dc
            DetectorClass dc = DetectorClass.Local;
            // Only the first element of deteClass is used, and an empty list keeps Local. A target
            // whose option config is marked as local host is also mapped to Local, so the helpers
            // take their local path.
            if (deteClass.Count > 0)
            {
                dc = deteClass[0];
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                {
                    dc = DetectorClass.Local;
                }
            }
            //是否安装IIS
            if (!IISHelper.IsIISInstalled(dc))
            {
                // Without IIS no site can be read, so Check returns a manual-repair failure before
                // m_lstRepair is reset.
                workResult.Message.Add("K/3 Cloud站点的执行权限、应用程序池和身份验证是不正确");
                workResult.Message.Add(ResManager.LoadKDString("目标机器中没有安装IIS，不能检测K/3 Cloud站点的设置。", "013004050804", SubSystemType.Tools));
                workResult.IsSuccessful = false;
                m_repairMode = enu_RepairMode.Manual;
                return workResult;
            }
            // A fresh list, so that entries from an earlier Check are not repaired again.
            m_lstRepair = new List<System.DirectoryServices.DirectoryEntry>();
            bool needRepair = false;
            System.DirectoryServices.DirectoryEntry dirEntry = null;
            string msgExec0 = ResManager.LoadKDString("[{0}]站点的[执行权限]没有设置为[纯脚本]。", "013004050805", SubSystemType.Tools);
            string msgAuthen0 = ResManager.LoadKDString("[{0}]站点的身份验证没有[启用匿名访问]或没有[集成Windows身份验证]。", "013004050806", SubSystemType.Tools);
            string msgAppPool = ResManager.LoadKDString("[{0}]站点的[应用程序池]没有设置为[K3CloudApp]。", "013004050807", SubSystemType.Tools);
            string msgSiteNotExist = ResManager.LoadKDString("K/3 Cloud站点 [{0}] 不存在。", "013004050790",SubSystemType.Tools);
            // notSetWebSite gathers configured site names whose IIS entry could not be loaded.
            // notExistSites gathers keys that have no configured name. Each item is followed by ",
            // ", and the final one is cut off before the text is formatted.
            StringBuilder notSetWebSite = new StringBuilder();
            StringBuilder notExistSites = new StringBuilder();
            List<string> iisSites = new List<string>();
            Dictionary<string, string> siteConfig = new Dictionary<string, string>();
            try
            {
                //不使用反射的方法是原来方法参数、返回值不够灵活
                iisSites.AddRange(new string[] { "K3CloudWebSite" });
                // Maps each key to the site name read from the KD web config for dc.
                // Dictionary.Add throws on a duplicate key, and the catch below turns that into a
                // failed check.
                foreach (string item in iisSites)
                {
                    siteConfig.Add(item, RegistryHelper.GetKDWebConfigValue(item, dc));
                }
                string siteName = "";
                System.DirectoryServices.PropertyCollection pc = null;
                foreach (string item in siteConfig.Keys)
                {
                    siteName = siteConfig[item];
                    // An empty name means the site is not configured, so it is recorded as missing
                    // instead of being looked up.
                    if (siteName.Length > 0)
                    {
                        // Reset for each site, so a mismatch on one site does not queue the next
                        // one.
                        needRepair = false;
                        dirEntry = IISHelper.GetIISWebSite(siteName, dc);
                        if (dirEntry != null)
                        {
                            pc = dirEntry.Properties;
                            if (pc.Contains("AccessFlags"))
                            {
                                // Values are compared as text. If the property is absent the test
                                // is skipped; any value other than 529 adds a message and marks
                                // the site for repair.
                                if (pc["AccessFlags"][0].ToString() != "529")
                                {
                                    needRepair = true;
                                    workResult.Message.Add(string.Format(msgExec0, siteName));
                                }
                            }
                            if (pc.Contains("AuthFlags"))
                            {
                                // The same rule applies to AuthFlags, with 5 as the expected text.
                                if (pc["AuthFlags"][0].ToString() != "5")
                                {
                                    needRepair = true;
                                    workResult.Message.Add(string.Format(msgAuthen0, siteName));
                                }
                            }
                        }
                        else
                        {
                            // A null entry means the site could not be read. needRepair stays
                            // false, so the site is never queued for repair.
                            notSetWebSite.Append(siteName + ", ");
                        }
                        if (needRepair)
                        {
                            m_lstRepair.Add(dirEntry);
                        }
                    }
                    else
                    {
                        notExistSites.Append(item + ", ");
                    }
                }
                //设置修复方式
                if (m_lstRepair.Count > 0)
                {
                    this.m_repairMode = enu_RepairMode.Auto;
                }
                else
                {
                    this.m_repairMode = enu_RepairMode.None;
                }
                if (notSetWebSite.Length > 0)
                {
                    // For a local target, an unreadable site replaces every earlier message with a
                    // headline and the failure text. For a remote target it is left out without a
                    // message. Remove drops the last ", ", so "A, B, " becomes "A, B".
                    if (dc == DetectorClass.Local)
                    {
                        workResult.Message.Clear();
                        workResult.Message.Add("K/3 Cloud站点的执行权限、应用程序池和身份验证是不正确");
                        workResult.Message.Add(string.Format(ResManager.LoadKDString("获取K/3 Cloud站点 [{0}] 失败，可能原因：站点不存在或者本机和检测的目标机器没有登录到同一域中。", "013004051776", SubSystemType.Tools), notSetWebSite.Remove(notSetWebSite.Length - 2, 2).ToString()));
                        this.m_repairMode = enu_RepairMode.Manual;
                        workResult.IsSuccessful = false;
                    }
                }
                if (notExistSites.Length > 0)
                {
                    // Names the config keys that have no site name and forces a manual repair.
                    workResult.Message.Add(string.Format(msgSiteNotExist, notExistSites.Remove(notExistSites.Length - 2, 2).ToString()));
                    workResult.IsSuccessful = false;
                    m_repairMode = enu_RepairMode.Manual;
                }
                // No message at all means every configured site passed. Only in that case does
                // this branch set IsSuccessful to true.
                if (workResult.Message.Count == 0)
                {
                    workResult.Message.Add(ResManager.LoadKDString("K/3 Cloud所有站点的设置正常。", "013004050808", SubSystemType.Tools));
                    workResult.IsSuccessful = true;
                }
                // WorkStatus means the check ran to the end, whatever the outcome of the settings
                // check.
                workResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                // The inner exception's message is preferred when there is one.
                if (ex.InnerException != null)
                {
                    workResult.ErrorMessage = ex.InnerException.Message;
                }
                else
                {
                    workResult.ErrorMessage = ex.Message;
                }
                workResult.Message.Add(ResManager.LoadKDString("检测K/3 Cloud站点的设置失败。", "013004050809", SubSystemType.Tools));
                workResult.IsSuccessful = false;
                workResult.WorkStatus = false;
            }
            return workResult;
        }

        /// <summary>
        /// 修改IIS站点（执行权限“纯脚本”和身份验证“启用匿名访问”或“集成Windows身份验证”）
        /// </summary>
        /// <param name="sName"></param>
        /// <returns></returns>
        public override WorkResult Repair(string sName)
        {
            WorkResult workResult = new WorkResult();
            try
            {
                // Works on the entries queued by the last Check. An empty list still reports
                // success, but without a message.
                if (m_lstRepair.Count > 0)
                {
                    foreach (System.DirectoryServices.DirectoryEntry item in m_lstRepair)
                    {
                        if (item.Properties.Contains("AccessFlags"))
                        {
                            // Only the first value of a property that exists is overwritten.
                            // CommitChanges writes each entry on its own, so an exception partway
                            // through leaves the earlier entries already changed in IIS.
                            item.Properties["AccessFlags"][0] = 529;
                        }
                        if (item.Properties.Contains("AuthFlags"))
                        {
                            item.Properties["AuthFlags"][0] = 5;
                        }

                        item.CommitChanges();
                    }
                    workResult.Message.Add(ResManager.LoadKDString("已成功修复K/3 Cloud站点的设置。", "013004050810", SubSystemType.Tools));
                }
                workResult.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                workResult.Message.Add(ResManager.LoadKDString("K/3 站点的设置修复失败。", "013004050811", SubSystemType.Tools));
                workResult.ErrorMessage = ex.Message;
                workResult.WorkStatus = false;
                workResult.IsSuccessful = false;
            }
            return workResult;
        }
    }
}
