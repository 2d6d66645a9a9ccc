/*
 * Checks which identity runs the application pool behind the IIS site at W3SVC/2/ROOT, and
 * switches it to Local System when asked. Check picks the target machine and opens the site's
 * metabase entry, locally or remotely with the configured machine name and credentials. It then
 * reads the site's apppoolid, looks the pool up through IISHelper and keeps the pool entry in
 * m_lstRepair. Repair depends on that stored entry, so it must follow a Check that got as far as
 * the pool lookup. Both methods report through WorkResult, and Check sets the inherited
 * m_repairMode to say whether an automatic repair is offered.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace K3CloudAssistant.Common.CheckPlugIn.IISCheck
{
    /// <summary>
    /// 管理中心应用程序池的运行账号检测，新增V1.0.2.0181020，不需要国际化
    /// </summary>
    public class AppManageAcountDetector : AbstractDetector
    {
        // Fields
        private DetectorClass dc;
        /// <summary>
        /// Pool entries found by Check. Each successful lookup appends one more entry and the list
        /// is never cleared, while Repair only ever uses the first entry.
        /// </summary>
        private List<DirectoryEntry> m_lstRepair = new List<DirectoryEntry>();


        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult result = new WorkResult();
            if (deteClass.Count > 0)
            {
                // Only the first detector class is used. When its option config marks it as the
                // local host, it is replaced by DetectorClass.Local so the IIS calls below take
                // the local path. With an empty deteClass, dc keeps the value from an earlier call
                // or its default.
                this.dc = deteClass[0];
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                {
                    this.dc = DetectorClass.Local;
                }
            }
            if (!IISHelper.IsIISInstalled(this.dc))
            {
                result.Message.Add("管理站点应用程序池的运行账号检测失败。");
                result.Message.Add("目标机器中没有安装IIS，不能检测ManageSite站点的设置。");
                result.IsSuccessful = false;
                base.m_repairMode = enu_RepairMode.Manual;
                return result;
            }
            try
            {
                string applicationPool;//DE的名称
                PropertyCollection properties = null;
                // Manual is the repair mode until the identity has been read, so every early
                // return below reports a problem that needs manual action.
                base.m_repairMode = enu_RepairMode.Manual;
                DirectoryEntry entry = null;

                if (this.dc == DetectorClass.Local)
                {
                    // Site number 2 under W3SVC is fixed as the site to inspect. The local
                    // connection passes no credentials.
                    entry = new DirectoryEntry(string.Format("IIS://localhost/W3SVC/2/ROOT"));
                }
                else
                {
                    OptionConfig itemOptions = ConfigInfo.GetOptionConfig(this.dc);
                    // A remote connection uses the machine name, user name and password from the
                    // option config of the resolved detector class.
                    entry = new DirectoryEntry(string.Format("IIS://{0}/W3SVC/2/ROOT", itemOptions.MachineName), itemOptions.UserName, itemOptions.Password);
                }
                if (entry == null)
                {
                    result.Message.Add("未找到ManageSite站点。");
                    result.IsSuccessful = false;
                    base.m_repairMode = enu_RepairMode.Manual;

                    return result;
                }
                else
                {
                    applicationPool = "";
                    properties = entry.Properties;
                    // Without an apppoolid property, applicationPool stays empty and is passed to
                    // GetIISWebAppPools as it is.
                    if (properties.Contains("apppoolid"))
                    {
                        applicationPool = properties["apppoolid"][0].ToString();
                    }
                    DirectoryEntry entry2 = IISHelper.GetIISWebAppPools(applicationPool, this.dc);
                    if (entry2 == null)
                    {
                        result.Message.Add(string.Format("{0}应用程序池未能找到，检查ManageSite站点的应用程序池。", applicationPool));
                        result.IsSuccessful = false;
                        base.m_repairMode = enu_RepairMode.Manual;
                        return result;
                    }
                    // The pool is stored before its identity is judged, so Repair has an entry
                    // even when the identity is already correct.
                    this.m_lstRepair.Add(entry2);
                    // AppPoolIdentityType is compared as trimmed text. The values 0, 1 and 2 map
                    // to the built-in accounts below, and any other value, for example 3, is shown
                    // as ApplicationPoolIdentify.
                    string str5 = entry2.Properties["AppPoolIdentityType"][0].ToString().Trim();
                    string str6 = "";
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
                    // Only identity 0 (Local System) passes this check. For example, a pool on 2
                    // (NetWork Service) fails with repair mode Auto, which lets Repair be offered.
                    if (str5 != "0")
                    {
                        result.Message.Add(string.Format("ManageSite站点的应用程序池的运行账号为{0}", str6));
                        result.IsSuccessful = false;
                        base.m_repairMode = enu_RepairMode.Auto;

                    }
                    else
                    {
                        result.Message.Add(string.Format("K/3站点的应用程序池的运行账号为{0}", str6));
                        result.IsSuccessful = true;
                        base.m_repairMode = enu_RepairMode.None;

                    }
                    // WorkStatus true means the check itself ran to the end, whatever IsSuccessful
                    // says.
                    result.WorkStatus = true;
                }
            }
            catch (Exception exception)
            {
                // An exception, such as a failed remote bind or a missing AppPoolIdentityType
                // value, becomes a failed result carrying the exception text. m_repairMode keeps
                // its last value here.
                result.IsSuccessful = false;
                result.Message.Add("管理站点应用程序池的运行账号检测失败。");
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
                // An empty list means no Check reached the pool lookup. In that case the result
                // fails with a nothing-to-repair message, and WorkStatus is still set to true.
                if (this.m_lstRepair.Count > 0)
                {
                    DirectoryEntry entry = this.m_lstRepair[0];
                    // Writes the text 0 (Local System) into the first stored entry. CommitChanges
                    // then sends it to IIS on the machine that entry was bound to.
                    entry.Properties["AppPoolIdentityType"][0] = "0";
                    entry.CommitChanges();
                    result.Message.Add("已成功修复管理站点应用程序池的运行账号为Local System。");
                    result.IsSuccessful = true;
                }
                else
                {
                    result.IsSuccessful = false;
                    result.Message.Add("未找到需要修复的管理站点。");
                }
                result.WorkStatus = true;
            }
            catch (Exception exception)
            {
                result.Message.Add("管理站点应用程序池的运行账号修复失败。");
                result.IsSuccessful = false;
                result.WorkStatus = false;
                result.ErrorMessage = exception.Message;
            }
            return result;
        }

    }
}
