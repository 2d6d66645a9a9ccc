/*
 * Reports and repairs the running state of the local Windows service named KDSvrMgr. Check and
 * Repair each fetch the service through ServiceHelper and keep it in m_serviceInstance. Check
 * passes when the service exists and its State is not stopped. Repair attempts to start it, and
 * both status flags follow the start result.
 */
using K3CloudAssistant.Common;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Management;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// KDSvrMgr服务检测器
    /// </summary>
    public class KDSvrMgrServiceEnvDetector : AbstractEnvDetector
    {
        /// <summary>
        /// Overwritten by every Check and Repair call with the current lookup result.
        /// </summary>
        private ManagementObject m_serviceInstance;

        public override void setDefaultVal()
        {
            base.setDefaultVal();
            sImg = "AppPool";
        }

        public override WorkResult Check(List<EnvDetectorClass> deteClass)
        {
            WorkResult workResult = new WorkResult();
            try
            {
                m_serviceInstance = ServiceHelper.GetServiceInstance("KDSvrMgr", DetectorClass.Local);
                if (m_serviceInstance != null)
                {
                    // The State text is lower-cased before comparing, so only "stopped" in any
                    // letter case fails and all other states pass.
                    if (m_serviceInstance["State"].ToString().ToLower() == "stopped")
                    {
                        // IsSuccessful is left at WorkResult's initial value on this path.
                        workResult.Message.Add(ResManager.LoadKDString("服务[KDSvrMgr]被禁用。", "013004050835", SubSystemType.Tools));
                    }
                    else
                    {
                        workResult.IsSuccessful = true;
                        workResult.Message.Add(ResManager.LoadKDString("服务[KDSvrMgr]已正常启动。", "013004050836", SubSystemType.Tools));
                    }
                }
                else
                {
                    // A missing service still ends with WorkStatus true, since the query finished.
                    workResult.Message.Add(ResManager.LoadKDString("服务[KDSvrMgr]不存在。", "013004050837", SubSystemType.Tools));
                }
                workResult.WorkStatus = true;
            }
            catch (Exception e)
            {
                workResult.Message.Add(ResManager.LoadKDString("检测服务[KDSvrMgr]状态失败。", "013004050838", SubSystemType.Tools));
                workResult.ErrorMessage = e.Message;
                // WorkStatus false distinguishes a query that threw from a service that is merely
                // stopped.
                workResult.WorkStatus = false;
            }

            return workResult;
        }

        public override WorkResult Repair(List<EnvDetectorClass> deteClass)
        {
            WorkResult workResult = new WorkResult();
            try
            {
                workResult.Message.Clear();
                m_serviceInstance = ServiceHelper.GetServiceInstance("KDSvrMgr", DetectorClass.Local);
                if (m_serviceInstance == null)
                {
                    // Without a service there is nothing to start, and the result comes back with
                    // no message or status set.
                    return workResult;
                }
                // A successful start returns immediately with both flags true.
                if (ServiceHelper.StartService(m_serviceInstance))
                {
                    workResult.Message.Add(ResManager.LoadKDString("已成功启动服务[KDSvrMgr]。", "013004050839", SubSystemType.Tools));
                    workResult.WorkStatus = true;
                    workResult.IsSuccessful = true;
                    return workResult;
                }
                else
                {
                    workResult.Message.Add(ResManager.LoadKDString("[KDSvrMgr]服务修复失败。", "013004050840", SubSystemType.Tools));
                    workResult.WorkStatus = false;
                    workResult.IsSuccessful = false;
                }
            }
            catch (Exception e)
            {
                // Both a false return and an exception from StartService produce this same failure
                // message.
                workResult.Message.Add(ResManager.LoadKDString("[KDSvrMgr]服务修复失败。", "013004050840", SubSystemType.Tools));
                workResult.ErrorMessage = e.Message;
                workResult.WorkStatus = false;
                workResult.IsSuccessful = false;
            }

            return workResult;
        }
    }
}
