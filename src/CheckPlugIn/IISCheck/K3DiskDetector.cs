/*
 * Reads the K/3 install path from the KDPRODUCT registry key, locally or remotely, and reports the
 * total and free space of the drive that holds it. The repair mode is None whenever no exception
 * occurs, and Repair returns null.
 */
using System;
using System.Collections.Generic;

namespace K3CloudAssistant.Common.CheckPlugIn.IISCheck
{
    /// <summary>
    /// K3磁盘空间小
    /// </summary>
    public class K3DiskDetector : AbstractDetector
    {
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
                string kdPath = "";
                // ConfigInfo.IsLocalHost, not dc, decides between local and remote registry
                // access. The remote read is directed at dc.
                if (ConfigInfo.IsLocalHost)
                {
                    kdPath = RegistryHelper.GetLocalRegistryValue(Microsoft.Win32.Registry.LocalMachine, @"SOFTWARE\KINGDEE\KDPRODUCT", "Path").ToString();
                }
                else
                {
                    kdPath = RegistryHelper.GetRemoteRegistryValue(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\KINGDEE\KDPRODUCT", "Path", Microsoft.Win32.RegistryValueKind.String, dc).ToString();
                }
                // An empty path means no K/3 system was found. Only a message is added, with no
                // disk query.
                if (kdPath.Length == 0)
                {
                    workResult.Message.Add(ResManager.LoadKDString("没有检测到K/3系统。", "013004050812", SubSystemType.Tools));
                }
                else
                {
                    ulong srcSize, freeSpace;
                    // The drive is the first two characters of the path, so "D:\K3ERP" gives "D:".
                    // Both sizes are turned into display text by ChangeDiskSizeToUnit.
                    SystemInfoHelper.GetLogicalDiskSize(kdPath.Substring(0, 2), out srcSize, out freeSpace, dc);
                    workResult.Message.Add(
                        string.Format(ResManager.LoadKDString("K/3系统所在磁盘空间大小为{0}，剩余大小为{1}。", "013004050813", SubSystemType.Tools),
                        SystemInfoHelper.ChangeDiskSizeToUnit(srcSize),
                        SystemInfoHelper.ChangeDiskSizeToUnit(freeSpace)));

                    workResult.WorkStatus = true;
                }
                // Set after both branches, so neither a found nor a missing install asks for
                // repair.
                this.m_repairMode = enu_RepairMode.None;
            }
            catch (Exception ex)
            {
                // Exceptions from the registry or disk query land here. The repair mode then keeps
                // whatever value it had before.
                workResult.Message.Add(ResManager.LoadKDString("检测K/3系统和账套所在磁盘的空间大小失败。", "013004050814", SubSystemType.Tools));
                workResult.ErrorMessage = ex.Message;
                workResult.WorkStatus = false;
            }
            return workResult;
        }

        public override WorkResult Repair(string sName)
        {
            return null;
        }
    }
}
