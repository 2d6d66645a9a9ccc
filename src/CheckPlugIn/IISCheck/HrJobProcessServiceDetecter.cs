/*
 * Checks that the Windows service HrJobProcess exists and is not stopped on the target, and starts
 * it on request. Check fetches the service's management object through ServiceHelper and keeps it
 * in m_serviceInstance. Repair proceeds only when that object is set, then starts the service by
 * name on the target stored in dc by the same Check.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace K3CloudAssistant.Common.CheckPlugIn.IISCheck
{
    /// <summary>
    /// "HrJobProcess"服务运行状态检查
    /// </summary>
    public class HrJobProcessServiceDetecter : AbstractDetector
    {
        // Fields
        private DetectorClass dc;
        /// <summary>
        /// Null until Check finds the service. Check overwrites it on every call, including with
        /// null when the service is absent.
        /// </summary>
        private ManagementObject m_serviceInstance;

        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult result = new WorkResult();
            if (deteClass.Count > 0)
            {
                // The first detector class is the target, replaced by DetectorClass.Local when its
                // config marks the local host.
                this.dc = deteClass[0];
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                {
                    this.dc = DetectorClass.Local;
                }
            }
            try
            {
                
                this.m_serviceInstance = ServiceHelper.GetServiceInstance("HrJobProcess", this.dc);
                if (this.m_serviceInstance != null)
                {
                    // The State value is compared lower-cased with stopped. Any other state counts
                    // as started.
                    if (this.m_serviceInstance["State"].ToString().ToLower() == "stopped")
                    {
                        result.Message.Add("服务“HrJobProcess”已停止。");
                        base.m_repairMode = enu_RepairMode.Auto;
                        result.IsSuccessful = false;
                    }
                    else
                    {
                        result.Message.Add(ResManager.LoadKDString("服务“HrJobProcess”已正常启动。", "013004050799", SubSystemType.Tools));
                        result.IsSuccessful = true;
                        base.m_repairMode = enu_RepairMode.None;

                    }
                }
                else
                {
                    result.Message.Add(ResManager.LoadKDString("服务“HrJobProcess”不存在。", "013004050800", SubSystemType.Tools));
                    result.IsSuccessful = false;
                    // A missing service cannot be created here, so only manual repair is offered.
                    base.m_repairMode = enu_RepairMode.Manual;
                }
                result.WorkStatus = true;
            }
            catch (Exception exception)
            {
                result.Message.Add(ResManager.LoadKDString("检测服务“HrJobProcess”状态失败。", "013004050801", SubSystemType.Tools));
                base.m_repairMode = enu_RepairMode.Manual;
                result.ErrorMessage = exception.Message;
                result.IsSuccessful = false;
                result.WorkStatus = false;
            }
            return result;
        }

        public override WorkResult Repair(string sName)
        {
            WorkResult result = new WorkResult();
            try
            {
                // Without a service found by Check, a blank WorkResult is returned and no start is
                // attempted.
                if (this.m_serviceInstance == null)
                {
                    return result;
                }
                // The service is started by name on dc. The helper's boolean alone decides
                // success, and a false result also sets WorkStatus false.
                if (ServiceHelper.StartService("HrJobProcess", this.dc))
                {
                    result.Message.Add(ResManager.LoadKDString("已成功启动服务“HrJobProcess”。", "013004050802", SubSystemType.Tools));
                    result.WorkStatus = true;
                    result.IsSuccessful = true;

                    return result;
                }
                else
                {
                    result.Message.Add(ResManager.LoadKDString("服务“HrJobProcess”启动失败。", "013004050803", SubSystemType.Tools));
                    result.WorkStatus = false;
                    result.IsSuccessful = false;

                }
            }
            catch (Exception exception)
            {
                result.Message.Add(ResManager.LoadKDString("服务“HrJobProcess”启动失败。", "013004050803", SubSystemType.Tools));
                result.ErrorMessage = exception.Message;
                result.WorkStatus = false;
                result.IsSuccessful = false;
            }
            return result;
        }

    }
}
