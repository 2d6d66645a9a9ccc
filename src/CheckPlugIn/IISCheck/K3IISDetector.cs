/*
 * Checks the IIS settings of six K/3 sites on the target and can repair them. Check resolves the
 * target and returns a manual-repair failure when IIS is missing. It then reads each site name
 * from the KD web config and compares each site's AccessFlags, AuthFlags and apppoolid with fixed
 * values. Sites that differ go into m_lstRepair and give Auto repair mode. Sites that are
 * unreadable or unconfigured can override this with Manual. Repair rewrites the queued entries, so
 * it has to follow Check on the same instance.
 */
using Microsoft.Win32;

using System;
using System.Collections.Generic;
using System.Text;

namespace K3CloudAssistant.Common.CheckPlugIn.IISCheck
{
    public class K3IISDetector: AbstractDetector
    {
        /// <summary>
        /// Directory entries that the last Check found wrong. The list is reset only after the IIS
        /// test has passed.
        /// </summary>
        private List<System.DirectoryServices.DirectoryEntry> m_lstRepair;
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult workResult = new WorkResult();
            //检测时先判断目标机器和本地环境是否一致，不一致则修复缓存信息dc
            DetectorClass dc = DetectorClass.Local;
            // Only the first element of deteClass is used. A target configured as local host is
            // mapped to Local.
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
                // No site can be read without IIS, so Check returns before m_lstRepair is rebuilt.
                workResult.Message.Add(ResManager.LoadKDString("目标机器中没有安装IIS，不能检测K/3站点的设置。", "013004050804", SubSystemType.Tools));
                workResult.IsSuccessful = false;
                m_repairMode = enu_RepairMode.Manual;
                return workResult;
            }
            m_lstRepair = new List<System.DirectoryServices.DirectoryEntry>();
            bool needRepair = false;
            System.DirectoryServices.DirectoryEntry dirEntry = null;
            string msgExec0 = ResManager.LoadKDString("[{0}]站点的[执行权限]没有设置为[纯脚本]。", "013004050805", SubSystemType.Tools);
            string msgAuthen0 = ResManager.LoadKDString("[{0}]站点的身份验证没有[启用匿名访问]或没有[集成Windows身份验证]。", "013004050806", SubSystemType.Tools);
            string msgAppPool = ResManager.LoadKDString("[{0}]站点的[应用程序池]没有设置为[KingdeeK3Net]。", "013004050807", SubSystemType.Tools);
            string msgSiteNotExist = ResManager.LoadKDString("K/3站点 [{0}] 不存在。", "013004050790",SubSystemType.Tools);
            // Each builder appends ", " after every name, and that final separator is removed
            // before the text is formatted.
            StringBuilder notExistSites = new StringBuilder();
            StringBuilder notSetWebSite = new StringBuilder();
            List<string> iisSites = new List<string>();
            Dictionary<string, string> siteConfig = new Dictionary<string, string>();
            try
            {
                //不使用反射的方法是原来方法参数、返回值不够灵活
                iisSites.AddRange(new string[] { "HrmsSite", "K3CRMSite", "K3HRClientSite", "K3HRServerSite", "K3HRWebServiceSite", "K3NETSite" });
                // Maps each of the six keys to its configured site name. A duplicate key would
                // make Add throw, and the catch reports that as a failed check.
                foreach (string item in iisSites)
                {
                    siteConfig.Add(item, RegistryHelper.GetKDWebConfigValue(item, dc));
                }
                string siteName = "";
                System.DirectoryServices.PropertyCollection pc =null;
                foreach (string item in siteConfig.Keys)
                {
                    siteName = siteConfig[item];
                    // An empty name marks the key as not configured, and no IIS lookup is done for
                    // it.
                    if (siteName.Length > 0)
                    {
                        // Reset for each site, so that only sites with a mismatch of their own are
                        // queued.
                        needRepair = false;
                        dirEntry = IISHelper.GetIISWebSite(siteName, dc);
                        if (dirEntry != null)
                        {
                            pc = dirEntry.Properties;
                            if (pc.Contains("AccessFlags"))
                            {
                                // Compared as text against 513. If AccessFlags is absent, this
                                // test is skipped.
                                if (pc["AccessFlags"][0].ToString() != "513")
                                {
                                    needRepair = true;
                                    workResult.Message.Add(string.Format(msgExec0, siteName));
                                }
                            }
                            if (pc.Contains("AuthFlags"))
                            {
                                if (pc["AuthFlags"][0].ToString() != "5")
                                {
                                    needRepair = true;
                                    workResult.Message.Add(string.Format(msgAuthen0, siteName));
                                }
                            }
                            if (pc.Contains("apppoolid"))
                            {
                                // The pool name is compared in lower case, so "KingdeeK3Net" and
                                // "KINGDEEK3NET" both pass.
                                if (pc["apppoolid"][0].ToString().ToLower() != "kingdeek3net")
                                {
                                    needRepair = true;
                                    workResult.Message.Add(string.Format(msgAppPool, siteName));
                                }
                            }
                        }
                        else//无法获取站点的情况
                        {
                            // A null entry is recorded as unreadable and never queued, because
                            // needRepair stays false.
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
                // The missing-site message is added here, before the unreadable-site branch below,
                // which may clear it.
                if (notExistSites.Length > 0)
                {
                    workResult.Message.Add(string.Format(msgSiteNotExist, notExistSites.Remove(notExistSites.Length - 2, 2).ToString()));
                }
                //设置修复方式
                if (m_lstRepair.Count > 0)
                {
                    // Auto when any entry is queued. The checks below can still turn this into
                    // Manual.
                    this.m_repairMode = enu_RepairMode.Auto;
                }
                else
                {
                    this.m_repairMode = enu_RepairMode.None;
                }
                // Only when the configured host is remote does an unreadable site clear all
                // earlier messages, including the missing-site message, and force Manual. For a
                // local host, unreadable sites are left out without a message.
                if (notSetWebSite.Length > 0 && !ConfigInfo.IsLocalHost)
                {
                    workResult.Message.Clear();
                    workResult.Message.Add(string.Format(ResManager.LoadKDString("获取K/3站点 [{0}] 失败，可能原因：站点不存在或者本机和检测的目标机器没有登录到同一域中。", "013004051776", SubSystemType.Tools), notSetWebSite.Remove(notSetWebSite.Length - 2, 2).ToString()));
                    this.m_repairMode = enu_RepairMode.Manual;
                    workResult.IsSuccessful = false;
                }
                // Missing sites force failure and Manual even if their message was cleared above.
                if (notExistSites.Length > 0)
                {
                    workResult.IsSuccessful = false;
                    m_repairMode = enu_RepairMode.Manual;
                }
                // An empty message list means every configured site passed, and only then is
                // IsSuccessful set to true.
                if (workResult.Message.Count == 0)
                {
                    workResult.Message.Add(ResManager.LoadKDString("K/3所有站点的设置正常。", "013004050808", SubSystemType.Tools));
                    workResult.IsSuccessful = true;
                }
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
                workResult.Message.Add(ResManager.LoadKDString("检测K/3站点的设置失败。", "013004050809", SubSystemType.Tools));
                workResult.WorkStatus = false;
            }
            return workResult;
        }

        /// <summary>
        /// 修改IIS站点（执行权限“纯脚本”、应用程序池“KingdeeK3Net”和身份验证“启用匿名访问”或“集成Windows身份验证”）
        /// </summary>
        /// <param name="sName"></param>
        /// <returns></returns>
        public override WorkResult Repair(string sName)
        {
            WorkResult workResult = new WorkResult();
            try
            {
                // Uses the entries from the last Check. An empty list returns IsSuccessful without
                // a message.
                if (m_lstRepair.Count > 0)
                {
                    foreach (System.DirectoryServices.DirectoryEntry item in m_lstRepair)
                    {
                        if (item.Properties.Contains("AccessFlags"))
                        {
                            // Writes 513, 5 and "KingdeeK3Net" only into properties that exist.
                            // CommitChanges runs per entry, so a failure partway through leaves
                            // the earlier entries already committed.
                            item.Properties["AccessFlags"][0] = 513;
                        }
                        if (item.Properties.Contains("AuthFlags"))
                        {
                            item.Properties["AuthFlags"][0] = 5;
                        }
                        if (item.Properties.Contains("apppoolid"))
                        {
                            item.Properties["apppoolid"][0] = "KingdeeK3Net";
                        }
                        item.CommitChanges();
                    }
                    workResult.Message.Add(ResManager.LoadKDString("已成功修复K/3站点的设置。", "013004050810", SubSystemType.Tools));
                }
                workResult.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                workResult.Message.Add(ResManager.LoadKDString("K/3站点的设置修复失败。", "013004050811", SubSystemType.Tools));
                workResult.ErrorMessage = ex.Message;
                workResult.WorkStatus = false;
                workResult.IsSuccessful = false;
            }
            return workResult;
        }
    }
}
