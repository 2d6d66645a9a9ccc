/*
 * Reports whether the Windows Application Server role is present on a chosen machine, picking the
 * test from the release named in the OS name: the IIS version for 2003, the `servermanagercmd -q`
 * listing for 2008 and a ServerManager registry InstallState for 2012. Check first resolves the
 * target machine into the dc field. It then runs each probe locally or remotely from that choice
 * and fills a WorkResult together with the inherited m_repairMode. Non-server editions pass
 * without any probe, and an exception turns into a failed result carrying the exception's text.
 */
using K3CloudAssistant.Common;
using K3CloudAssistant.Common.CheckPlugIn.AccessCheck;
using System;
using System.Collections.Generic;

namespace K3CloudAssistant.Common.CheckPlugIn.AccessCheck
{
    public class WinAppServerDetector : AbstractDetector
    {
        /// <summary>
        /// Target machine for the current Check call; when the list passed in is empty it keeps its
        /// earlier value, which on a new instance is Local because Local is 0.
        /// </summary>
        private DetectorClass dc;
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult rr = new WorkResult();
            // Only the first entry of deteClass is used, and a machine configured as the local
            // host is probed with local calls instead of remote ones.
            if (deteClass.Count > 0)
            {
                dc = deteClass[0];
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                {
                    dc = DetectorClass.Local;
                }
            }
            try
            {
                string sOsName = ComplusHelper.GetOSName(dc);
                // The three release tests below are separate ifs, so a server name containing none
                // of 2003, 2008 or 2012 adds no message and leaves IsSuccessful at its initial
                // value, while WorkStatus still ends true.
                if (sOsName.IndexOf("Server") > 0)
                {
                    if (sOsName.IndexOf("2003") > 0)
                    {
                        // For 2003 the role counts as installed whenever IISHelper reports any
                        // non-empty IIS version.
                        if (string.IsNullOrEmpty(IISHelper.ISSVersion(dc)))
                        {
                            rr.Message.Add("应用程序服务器未安装。");
                            m_repairMode = enu_RepairMode.Manual;
                            rr.IsSuccessful = false;
                        }
                        else
                        {
                            rr.Message.Add("应用程序服务器已安装。");
                            m_repairMode = enu_RepairMode.None;
                            rr.IsSuccessful = true;
                        }
                    }
                    if (sOsName.IndexOf("2008") > 0)
                    {
                        // The local and remote branches differ only in how `servermanagercmd -q`
                        // is run; its output is then searched for the role line with a checked [X]
                        // box or an empty [ ] box.
                        if (dc == DetectorClass.Local)
                        {
                            string tmpCmd = ExecutCmd.ExecutCommand("servermanagercmd -q");
                            // If neither marker appears in the output, no message is added and
                            // neither the flags nor m_repairMode are set here.
                            if (tmpCmd.IndexOf("[X] 应用程序服务器") > 0)
                            {
                                rr.Message.Add(ResManager.LoadKDString("应用程序服务器已安装。", "013001051545", SubSystemType.Tools));
                                m_repairMode = enu_RepairMode.None;
                                rr.IsSuccessful = true;
                            }
                            else if (tmpCmd.IndexOf("[ ] 应用程序服务器") > 0)
                            {
                                rr.Message.Add(ResManager.LoadKDString("应用程序服务器未安装。", "013001051546", SubSystemType.Tools));
                                m_repairMode = enu_RepairMode.Manual;
                                rr.IsSuccessful = false;
                            }
                        }
                        else
                        {
                            string tmpCmd = ExecutCmd.ExecutCommandRemote("servermanagercmd -q", dc);
                            if (tmpCmd.IndexOf("[X] 应用程序服务器") > 0)
                            {
                                rr.Message.Add(ResManager.LoadKDString("应用程序服务器已安装。", "013001051545", SubSystemType.Tools));
                                m_repairMode = enu_RepairMode.None;
                                rr.IsSuccessful = true;
                            }
                            else if (tmpCmd.IndexOf("[ ] 应用程序服务器") > 0)
                            {
                                rr.Message.Add(ResManager.LoadKDString("应用程序服务器未安装。", "013001051546", SubSystemType.Tools));
                                m_repairMode = enu_RepairMode.Manual;
                                rr.IsSuccessful = false;
                            }
                        }
                    }
                    if (sOsName.IndexOf("2012") > 0)
                    {
                        string regChaKey = @"SOFTWARE\Microsoft\ServerManager\ServicingStorage\ServerComponentCache\Application-Server";
                        string regName = "InstallState";
                        if (dc == DetectorClass.Local)
                        {
                            // Only an InstallState of 1 counts as installed; every other value is
                            // reported as not installed with manual repair.
                            int regValue = ComplusHelper.GetInt(RegistryHelper.GetLocalRegistryValue(Microsoft.Win32.Registry.LocalMachine, regChaKey, regName));
                            if (regValue == 1)
                            {
                                rr.Message.Add(ResManager.LoadKDString("应用程序服务器已安装。", "013001051545", SubSystemType.Tools));
                                m_repairMode = enu_RepairMode.None;
                                rr.IsSuccessful = true;
                            }
                            else
                            {
                                rr.Message.Add(ResManager.LoadKDString("应用程序服务器未安装。", "013001051546", SubSystemType.Tools));
                                m_repairMode = enu_RepairMode.Manual;
                                rr.IsSuccessful = false;
                            }
                        }
                        else
                        {
                            // The remote read asks for the value as a DWord under HKLM on the
                            // target machine.
                            int regValue = ComplusHelper.GetInt(RegistryHelper.GetRemoteRegistryValue(Microsoft.Win32.RegistryHive.LocalMachine, regChaKey, regName, Microsoft.Win32.RegistryValueKind.DWord, dc));
                            if (regValue == 1)
                            {
                                rr.Message.Add(ResManager.LoadKDString("应用程序服务器已安装。", "013001051545", SubSystemType.Tools));
                                m_repairMode = enu_RepairMode.None;
                                rr.IsSuccessful = true;
                            }
                            else
                            {
                                rr.Message.Add(ResManager.LoadKDString("应用程序服务器未安装。", "013001051546", SubSystemType.Tools));
                                m_repairMode = enu_RepairMode.Manual;
                                rr.IsSuccessful = false;
                            }
                        }
                    }
                }
                else
                {
                    rr.Message.Add(ResManager.LoadKDString("操作系统不是服务器版本，不需安装应用程序服务器。", "013001051545", SubSystemType.Tools));
                    m_repairMode = enu_RepairMode.None;
                    rr.IsSuccessful = true;
                }
                // WorkStatus only records that the probing ran without an exception; IsSuccessful
                // separately says whether the role check passed.
                rr.WorkStatus = true;
            }
            catch (Exception e)
            {
                // When the exception wraps another, only the inner message is kept as
                // ErrorMessage, and the localized failure text goes into Message.
                if (e.InnerException != null)
                {
                    rr.ErrorMessage = e.InnerException.Message;
                }
                else
                {
                    rr.ErrorMessage = e.Message;
                }
                rr.Message.Add(ResManager.LoadKDString("应用程序服务器检测失败。", "013001051548", SubSystemType.Tools));
                rr.WorkStatus = false;
                rr.IsSuccessful = false;
            }
            return rr;
        }

        public override WorkResult Repair(string sName)
        {
            return null;
        }
    }
}
