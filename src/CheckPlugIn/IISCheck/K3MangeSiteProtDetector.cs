/*
 * Checks whether the IIS site at W3SVC/2 on the target has ":8000:" as its first server binding.
 * Check resolves the target and requires IIS. It then opens the entry: by localhost for Local,
 * otherwise by machine name with the option config's credentials. The entry is kept in
 * m_lstRepair, and the binding is compared in lower case. Any other binding, and any exception,
 * give a manual-repair result. Repair returns null.
 */
using System;
using System.Collections.Generic;

namespace K3CloudAssistant.Common.CheckPlugIn.IISCheck
{
    /// <summary>
    /// K3Cloud管理站点使用端口是否被占用
    /// </summary>
    public class K3MangeSiteProtDetector : AbstractDetector
    {
        /// <summary>
        /// The resolved target. It is set only when deteClass is not empty.
        /// </summary>
        private DetectorClass dc;
        /// <summary>
        /// ManageSite
        /// </summary>
        System.DirectoryServices.DirectoryEntry m_lstRepair = new System.DirectoryServices.DirectoryEntry();
        /// <summary>
        /// K3Cloud管理站点使用端口8000是否被占用
        /// </summary>
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult workResult = new WorkResult();
            // Only the first element is used. A target configured as local host becomes Local.
            if (deteClass.Count > 0)
            {
                this.dc = deteClass[0];
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                {
                    dc = DetectorClass.Local;
                }
            }
            //是否安装IIS
            if (!IISHelper.IsIISInstalled(dc))
            {
                // Without IIS the check returns at once with a manual-repair failure.
                workResult.Message.Add("K3Cloud管理站点使用端口是否被占用检测失败。");
                workResult.Message.Add(ResManager.LoadKDString("目标机器中没有安装IIS，不能检测ManageSite网站的设置。", "013004050804", SubSystemType.Tools));
                workResult.IsSuccessful = false;
                m_repairMode = enu_RepairMode.Manual;
                return workResult;
            }
            try
            {
                System.DirectoryServices.DirectoryEntry de = null;
                // Manual is preset, so the mode is Manual unless a branch below decides otherwise.
                m_repairMode = enu_RepairMode.Manual;
                if (dc == DetectorClass.Local)
                {
                    // Site id 2 under W3SVC is fixed. The local path uses localhost and no
                    // explicit credentials.
                    de = new System.DirectoryServices.DirectoryEntry(string.Format(@"IIS://localhost/W3SVC/2"));
                }
                else
                {
                    OptionConfig oc = ConfigInfo.GetOptionConfig(dc);
                    string dirEntry = string.Format(@"IIS://{0}/W3SVC/2", oc.MachineName);
                    // For a remote target, the machine name, user name and password all come from
                    // the option config for dc.
                    de = new System.DirectoryServices.DirectoryEntry(dirEntry)
                    {
                        Username = oc.UserName,
                        Password = oc.Password
                    };
                }
                var c = de.Properties;
                m_lstRepair = de;
                var f = de.Children;

                bool siteExist = true;
                // Only the first binding is compared. For example, ":8000:" passes, while ":80:"
                // or ":8000:host" fail.
                if (c["ServerBindings"][0].ToString().ToLower() == ":8000:")
                {
                    if (siteExist)
                    {
                        workResult.Message.Add("K3Cloud管理站点站点的端口8000未被占用。");
                        workResult.IsSuccessful = true;
                        m_repairMode = enu_RepairMode.None;
                    }
                    else
                    {
                        workResult.Message.Add("K3Cloud管理站点不存在或更改此站点名称。");
                        workResult.IsSuccessful = false;
                        m_repairMode = enu_RepairMode.Manual;
                    }
                }
                else
                {
                    workResult.Message.Add("K3Cloud管理站点站点的端口8000被占用。");
                    workResult.IsSuccessful = false;
                    m_repairMode = enu_RepairMode.Manual;
                }
                // WorkStatus is true whenever the binding could be read, whichever branch ran.
                workResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                // This includes an absent ServerBindings property or an unreachable host.
                workResult.WorkStatus = false;
                workResult.Message.Add("K3Cloud管理站点的端口是否被占用检测失败。");
                workResult.ErrorMessage = ex.Message;
                workResult.IsSuccessful = false;
                m_repairMode = enu_RepairMode.Manual;
            }
            return workResult;
        }

        public override WorkResult Repair(string sName)
        {
            return null;
        }
    }
}
