/*
 * Checks the Windows service KDHRHost on the target through ServiceHelper, and starts it on
 * repair. Check keeps the service object in m_serviceInstance and reads its State property.
 * "stopped" (in any case) asks for Auto repair, any other state is success, and a service that
 * cannot be found needs Manual repair. Repair starts the object kept by Check, so it must follow
 * Check on the same instance.
 */
using System;
using System.Collections.Generic;

namespace K3CloudAssistant.Common.CheckPlugIn.IISCheck
{
    /// <summary>
    /// 检测“中间服务”是否运行
    /// </summary>
    public class KDHRHostServiceDetector : AbstractDetector
    {
        /// <summary>
        /// The resolved target. It is set only when deteClass is not empty; a target configured as
        /// local host becomes Local.
        /// </summary>
        private DetectorClass dc;
        /// <summary>
        /// The service object from the last Check. It is null when the service was not found, and
        /// then Repair returns an empty result.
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
                // The service is looked up by the service name KDHRHost on dc.
                m_serviceInstance = ServiceHelper.GetServiceInstance("KDHRHost", dc);
                if (m_serviceInstance != null)
                {
                    // Only the exact state "stopped" counts as down. Other states, pending ones
                    // included, are reported as started.
                    if (m_serviceInstance["State"].ToString().ToLower() == "stopped")
                    {
                        workResult.Message.Add(ResManager.LoadKDString("服务[KDHRHost]已停止。", "013004050815", SubSystemType.Tools));
                        this.m_repairMode = enu_RepairMode.Auto;
                        workResult.IsSuccessful = false;
                    }
                    else
                    {
                        workResult.Message.Add(ResManager.LoadKDString("服务[KDHRHost]已正常启动。", "013004050816", SubSystemType.Tools));
                        m_repairMode = enu_RepairMode.None;
                        workResult.IsSuccessful = true;
                    }
                }
                else
                {
                    // A service that does not exist cannot be started, so the repair mode is
                    // Manual.
                    workResult.Message.Add(ResManager.LoadKDString("服务[KDHRHost不存在。", "013004050817", SubSystemType.Tools));
                    m_repairMode = enu_RepairMode.Manual;
                    workResult.IsSuccessful = false;
                }
                workResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                workResult.Message.Add(ResManager.LoadKDString("检测服务[KDHRHost]状态失败。", "013004050818", SubSystemType.Tools));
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
                    workResult.Message.Add(ResManager.LoadKDString("已成功启动服务[KDHRHost]。", "013004050819", SubSystemType.Tools));
                    workResult.WorkStatus = true;
                }
                else
                {
                    workResult.Message.Add(ResManager.LoadKDString("服务[KDHRHost]启动失败。", "013004050820", SubSystemType.Tools));
                    workResult.WorkStatus = false;
                }
            }
            catch (Exception ex)
            {
                // A thrown exception is reported with the same text as a start that returned
                // false, plus the exception message.
                workResult.Message.Add(ResManager.LoadKDString("服务[KDHRHost]启动失败。", "013004050820", SubSystemType.Tools));
                workResult.ErrorMessage = ex.Message;
                workResult.WorkStatus = false;
            }
            return workResult;
        }
    }
}
