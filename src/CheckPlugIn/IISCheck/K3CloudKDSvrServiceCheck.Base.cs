/*
 * Checks through WMI whether KDSvrMgrService is running on the local machine and, if it is
 * stopped, starts it. Check stores the service's management object in a field, and Repair uses it
 * to start the service, so Repair does nothing until Check has found the service.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Security.Principal;
using System.ServiceProcess;
using Microsoft.Win32;

namespace K3CloudAssistant.Common.CheckPlugIn.IISCheck
{
    public class KDSvrMgrServiceDetector : AbstractDetector
    {
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult value = new WorkResult();

            try
            {
                m_serviceInstance = ServiceHelper.GetServiceInstance("KDSvrMgrService", DetectorClass.Local);
                if (m_serviceInstance != null)
                {
                    // Only the state "stopped" (ignoring case) leads to an automatic repair; any
                    // other state, such as paused or pending, is reported as running.
                    if (m_serviceInstance["State"].ToString().ToLower() == "stopped")
                    {
                        value.Message.Add(ResManager.LoadKDString("加密服务[KDSvrmgrService]被禁用。", "013004050835", SubSystemType.Tools));
                        base.m_repairMode = enu_RepairMode.Auto;
                    }
                    else
                    {
                        value.Message.Add(ResManager.LoadKDString("加密服务[KDSvrmgrService]已正常启动。", "013004050836", SubSystemType.Tools));
                        base.m_repairMode = enu_RepairMode.None;
                        value.IsSuccessful = true;
                    }
                }
                else
                {
                    // A missing service cannot be started, so repair is left to the user.
                    value.Message.Add(ResManager.LoadKDString("服务[KDSvrmgrService]不存在。", "013004050837", SubSystemType.Tools));
                    base.m_repairMode = enu_RepairMode.Manual;
                }
                value.WorkStatus = true;
            }
            catch (Exception ex)
            {
                value.Message.Add(ResManager.LoadKDString("检测服务[KDSvrMgrService]状态失败。", "013004050838", SubSystemType.Tools));
                base.m_repairMode = enu_RepairMode.Manual;
                value.ErrorMessage = ex.Message;
                value.WorkStatus = false;
            }
            return value;
        }

        public override WorkResult Repair(string sName)
        {
            WorkResult value = new WorkResult();

            try
            {
                // A null instance means Check did not run or did not find the service, and the
                // result returned is empty.
                if (m_serviceInstance == null)
                {
                    return value;
                }
                // WorkStatus is true only when StartService returns true; a false return and an
                // exception both give the same failure message.
                if (ServiceHelper.StartService(m_serviceInstance)==true)
                {
                    value.Message.Add(ResManager.LoadKDString("已成功启动服务[KDSvrMgrService]。", "013004050839", SubSystemType.Tools));
                    value.WorkStatus = true;
                    return value;
                }
                value.Message.Add(ResManager.LoadKDString("K/3 Cloud加密服务修复失败。", "013004050840", SubSystemType.Tools));
                value.WorkStatus = false;
            }
            catch (Exception ex)
            {
                value.Message.Add(ResManager.LoadKDString("K/3 Cloud加密服务修复失败。", "013004050840", SubSystemType.Tools));
                value.ErrorMessage = ex.Message;
                value.WorkStatus = false;
            }
            return value;
        }

        /// <summary>
        /// WMI object for the service, set by Check and read by Repair.
        /// </summary>
        private ManagementObject m_serviceInstance;
    }
}
