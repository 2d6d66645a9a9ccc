/*
 * Checks the Windows service KDSvrMgr on the target through ServiceHelper, and starts it on
 * repair. Check keeps the service object in m_serviceInstance and judges it by its State property.
 * "stopped" (in any case) asks for Auto repair, any other state counts as success, and a missing
 * service needs Manual repair. Repair starts the object kept by Check, so it must follow Check on
 * the same instance.
 */
using System;
using System.Collections.Generic;

namespace K3CloudAssistant.Common.CheckPlugIn.IISCheck
{
    public class K3NetServiceDetector: AbstractDetector
    {
        /// <summary>
        /// The resolved target. It is set only when deteClass is not empty; a target configured as
        /// local host becomes Local.
        /// </summary>
        private DetectorClass dc;
        /// <summary>
        /// The service object from the last Check. It is null when the service was not found, and
        /// then Repair does nothing.
        /// </summary>
        private System.Management.ManagementObject m_serviceInstance;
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
                // The service is looked up by its service name on dc.
                m_serviceInstance = ServiceHelper.GetServiceInstance("KDSvrMgr", dc);
                if (m_serviceInstance != null)
                {
                    // Only the exact state "stopped" counts as down. Other states, pending ones
                    // included, are reported as started.
                    if (m_serviceInstance["State"].ToString().ToLower() == "stopped")
                    {
                        workResult.Message.Add(ResManager.LoadKDString("服务[Kingdee K/3 service manager for .NET]已停止。", "013004050815", SubSystemType.Tools));
                        this.m_repairMode = enu_RepairMode.Auto;
                        workResult.IsSuccessful = false;
                    }
                    else
                    {
                        workResult.Message.Add(ResManager.LoadKDString("服务[Kingdee K/3 service manager for .NET]已正常启动。", "013004050816", SubSystemType.Tools));
                        m_repairMode = enu_RepairMode.None;
                        workResult.IsSuccessful = true;
                    }
                }
                else
                {
                    // A missing service cannot be started automatically, so the repair mode is
                    // Manual.
                    workResult.Message.Add(ResManager.LoadKDString("服务[Kingdee K/3 service manager for .NET]不存在。", "013004050817", SubSystemType.Tools));
                    m_repairMode = enu_RepairMode.Manual;
                    workResult.IsSuccessful = false;
                }
                workResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                workResult.Message.Add(ResManager.LoadKDString("检测服务[Kingdee K/3 service manager for .NET]状态失败。", "013004050818", SubSystemType.Tools));
                m_repairMode = enu_RepairMode.Manual;
                workResult.ErrorMessage = ex.Message;
                workResult.IsSuccessful = false;
                workResult.WorkStatus = false;
            }
            return workResult;
        }

        public override WorkResult Repair(string sName)
        {
            WorkResult workResult = new WorkResult();
            try
            {
                // When no service was found, an empty result without messages is returned.
                if (m_serviceInstance == null)
                {
                    return workResult;
                }
                // WorkStatus follows the boolean returned by StartService.
                if (ServiceHelper.StartService(m_serviceInstance))
                {
                    workResult.Message.Add(ResManager.LoadKDString("已成功启动服务[Kingdee K/3 service manager for .NET]。", "013004050819", SubSystemType.Tools));
                    workResult.WorkStatus = true;
                }
                else
                {
                    workResult.Message.Add(ResManager.LoadKDString("服务[Kingdee K/3 service manager for .NET]启动失败。", "013004050820", SubSystemType.Tools));
                    workResult.WorkStatus = false;
                }
            }
            catch (Exception ex)
            {
                // An exception during the start is reported with the same text as a start that
                // returned false, plus the exception message.
                workResult.Message.Add(ResManager.LoadKDString("服务[Kingdee K/3 service manager for .NET]启动失败。", "013004050820", SubSystemType.Tools));
                workResult.ErrorMessage = ex.Message;
                workResult.WorkStatus = false;
            }
            return workResult;
        }
    }
}
