/*
 * Checks that the local Users group can write to three folders under the KDHR install directory,
 * and grants rights on repair. Check reads the KDHR Path from the registry: the Wow6432Node key
 * first, then the plain key. It builds the three folder paths and tests them only when the drive
 * is NTFS and the Users account exists. Folders without write access go into m_lstRepair, and
 * Repair sets Users rights on exactly those folders, so it must follow Check on the same instance.
 */
using System;
using System.Collections.Generic;

namespace K3CloudAssistant.Common.CheckPlugIn.IISCheck
{
    /// <summary>
    /// 08、KDHR目录权限设置
    /// </summary>
    public class KDHRDirPermisionDetector : AbstractDetector
    {
        /// <summary>
        /// Folders that failed the write test in the last Check.
        /// </summary>
        List<string> m_lstRepair;
        /// <summary>
        /// The resolved target. It is set only when deteClass is not empty; a target configured as
        /// local host becomes Local.
        /// </summary>
        private DetectorClass dc;
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult workResult = new WorkResult();
            if (deteClass.Count > 0)
            {
                this.dc = deteClass[0];
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                {
                    dc = DetectorClass.Local;
                }
            }
            try
            {
                //需要设置Users用户写入权限的目录
                List<string> dirNeedSetPermission = new List<string>();
                // Rebuilt on every Check, so earlier failures are not repaired again.
                m_lstRepair = new List<string>();
                string msgWritePermision = ResManager.LoadKDString("Users用户对目录[{0}]没有写入权限。", "013004050821", SubSystemType.Tools);
                string HRMSitePath = "";
                // dc decides between local and remote registry access. Both paths try the same two
                // keys in the same order.
                if (dc == DetectorClass.Local)
                {
                    HRMSitePath = RegistryHelper.GetLocalRegistryValue(Microsoft.Win32.Registry.LocalMachine, @"SOFTWARE\Wow6432Node\KINGDEE\KDHR", "Path").ToString();
                    // An empty value under Wow6432Node falls back to the key without it.
                    if (string.IsNullOrEmpty(HRMSitePath))
                    {
                        HRMSitePath = RegistryHelper.GetLocalRegistryValue(Microsoft.Win32.Registry.LocalMachine, @"SOFTWARE\KINGDEE\KDHR", "Path").ToString();
                    }
                }
                else
                {
                    HRMSitePath = HRMSitePath = RegistryHelper.GetRemoteRegistryValue(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\Wow6432Node\KINGDEE\KDHR", "Path", Microsoft.Win32.RegistryValueKind.String, dc).ToString();
                    if (string.IsNullOrEmpty(HRMSitePath))
                    {
                        HRMSitePath = RegistryHelper.GetRemoteRegistryValue(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\KINGDEE\KDHR", "Path", Microsoft.Win32.RegistryValueKind.String, dc).ToString();
                    }

                }
                // An empty path means KDHR is not installed, which ends the check with repair mode
                // None.
                if (HRMSitePath.Length == 0)
                {
                    workResult.Message.Add(ResManager.LoadKDString("没有找到KDHR站点的目录。", "013004050822", SubSystemType.Tools));
                    m_repairMode = enu_RepairMode.None;
                }
                else
                {
                    // The folders are appended to the install path, so "C:\KDHR" gives
                    // "C:\KDHR\SITEFILE\WebUI\KDNote".
                    string path1 = HRMSitePath + @"\SITEFILE\WebUI\KDNote";
                    string path2 = HRMSitePath + @"\SITEFILE\WebUI\UKDWEB\M_PA\Upload";
                    string path3 = HRMSitePath + @"\SITEFILE\WebUI\RCManage\Photos";
                    // The first two characters of the path are passed as the drive. Only a file
                    // system reported as NTFS (compared in upper case) is tested; any other gives
                    // the no-permission-needed message.
                    dirNeedSetPermission.AddRange(new string[] { path1, path2, path3 });
                    //磁盘格式NTFS才需要设置目录权限
                    if (SystemInfoHelper.GetLogicalDiskFileSystem(HRMSitePath.Substring(0, 2), dc).ToUpper() == "NTFS")
                    {
                        // Without a Users account there is nothing to test or grant, so the result
                        // is a manual-repair failure.
                        if (SystemInfoHelper.IsLocalAccountExists("Users", dc))
                        {
                            foreach (string item in dirNeedSetPermission)
                            {
                                // Each folder that lacks write access adds one message and is
                                // queued for Repair.
                                if (!SystemInfoHelper.CheckDirectoryPermision("Users", AccessPrivileges.Write, item, dc))
                                {
                                    workResult.Message.Add(string.Format(msgWritePermision, item));
                                    m_lstRepair.Add(item);
                                }
                            }
                            // No message was added earlier on this path, so the message count
                            // equals the number of failing folders.
                            if (workResult.Message.Count > 0)
                            {
                                m_repairMode = enu_RepairMode.Auto;
                            }
                            else
                            {
                                workResult.Message.Add(ResManager.LoadKDString("Users用户对KDHR站点的目录有写入权限。", "013004050823", SubSystemType.Tools));
                                m_repairMode = enu_RepairMode.None;
                                workResult.IsSuccessful = true;
                            }
                        }
                        else
                        {
                            workResult.Message.Add(ResManager.LoadKDString("没有找到Users用户组，请先添加后再检测。", "013004051802", SubSystemType.Tools));
                            m_repairMode = enu_RepairMode.Manual;
                            workResult.IsSuccessful = false;
                        }
                    }
                    else
                    {
                        workResult.Message.Add(ResManager.LoadKDString("KDHR站点所在磁盘格式为FAT32，无需设置目录权限。", "013004050824", SubSystemType.Tools));
                        m_repairMode = enu_RepairMode.None;
                        workResult.IsSuccessful = false;
                    }
                }
                // WorkStatus is true on every path that does not throw, including the one where
                // KDHR is not found.
                workResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                workResult.Message.Add(ResManager.LoadKDString("检测KDHR目录的权限失败。", "013004050825", SubSystemType.Tools));
                workResult.ErrorMessage = ex.Message;
                workResult.WorkStatus = false;
            }
            return workResult;
        }

        /// <summary>
        /// 为Users用户添加目录的写入权限
        /// </summary>
        /// <param name="sName"></param>
        /// <returns></returns>
        public override WorkResult Repair(string sName)
        {
            WorkResult workResult = new WorkResult();
            string msgFailed_1 = ResManager.LoadKDString("设置Users用户对KDHR站点的目录[{0}]写入权限失败。", "013004050826", SubSystemType.Tools);
            try
            {
                // Uses the folders queued by the last Check. An empty list gives a result with no
                // messages.
                if (m_lstRepair.Count > 0)
                {
                    foreach (string item in m_lstRepair)
                    {
                        // Grants Inherit, Read, Write, Delete and Execute to Users. A false return
                        // adds a message for that folder and moves on to the next. The closing
                        // success message is added after the loop either way.
                        if (!SystemInfoHelper.SetDirectoryPermision("Users", AccessPrivileges.Inherit | AccessPrivileges.Read | AccessPrivileges.Write | AccessPrivileges.Delete | AccessPrivileges.Execute, item, dc))
                        {
                            workResult.Message.Add(string.Format(msgFailed_1, item));
                        }
                    }
                    workResult.Message.Add(ResManager.LoadKDString("已成功设置Users用户对KDHR站点目录的写入权限。", "013004050827", SubSystemType.Tools));
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop, so folders later in the list are left unchanged.
                workResult.Message.Add(ResManager.LoadKDString("设置KDHR站点的目录权限失败。", "013004050828", SubSystemType.Tools));
                workResult.ErrorMessage = ex.Message;
                workResult.WorkStatus = false;
            }
            return workResult;
        }
    }
}
