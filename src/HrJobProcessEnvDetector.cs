/*
 * Checks that the local HrJobProcess service exists and is not stopped, and starts it on repair.
 * Both methods look the service up again through ServiceHelper and store it in m_serviceInstance,
 * so Repair does not depend on an earlier Check. Messages come from ResManager by resource key.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Management;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// hrJobProees 是否启动
    /// </summary>
    public class HrJobProcessEnvDetector : AbstractEnvDetector
    {
        /// <summary>
        /// Holds the last service object found by Check or Repair; it is null when the service is
        /// absent.
        /// </summary>
        private ManagementObject m_serviceInstance = null;
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            this.sImg = "AppPool";
        }

        public override WorkResult Check(List<EnvDetectorClass> deteClass)
        {
            WorkResult oRes = new WorkResult();
            try
            {
                m_serviceInstance = K3CloudAssistant.Common.ServiceHelper.GetServiceInstance("HrJobProcess", K3CloudAssistant.Common.DetectorClass.Local);
                if (m_serviceInstance != null)
                {
                    // Only the state "stopped", compared case-insensitively, counts as a failure.
                    // Any other state, such as a pending one, is reported as started.
                    if (((System.Management.ManagementObject)m_serviceInstance)["State"].ToString().ToLower() == "stopped")
                    {
                        // IsSuccessful is not set on this path, nor when the service is missing,
                        // so it keeps the WorkResult default.
                        oRes.Message.Add(ResManager.LoadKDString("服务[HrJobProcess]被禁用。", "013004050835", SubSystemType.Tools));

                    }
                    else
                    {
                        oRes.IsSuccessful = true;
                        oRes.Message.Add(ResManager.LoadKDString("服务[HrJobProcess]已正常启动。", "013004050836", SubSystemType.Tools));
                    }
                }
                else
                {
                    oRes.Message.Add(ResManager.LoadKDString("服务[HrJobProcess]不存在。", "013004050837", SubSystemType.Tools));
                }
                // WorkStatus true means the check itself ran, even when the service is missing or
                // stopped.
                oRes.WorkStatus = true;
            }
            catch (Exception ex)
            {
                oRes.Message.Add(ResManager.LoadKDString("检测服务[HrJobProcess]状态失败。", "013004050838", SubSystemType.Tools));
                oRes.ErrorMessage = ex.Message;
                oRes.WorkStatus = false;
            }

            return oRes;
        }

        public override WorkResult Repair(List<EnvDetectorClass> deteClass)
        {
            WorkResult oRes = new WorkResult();
            try
            {
                oRes.Message.Clear();
                m_serviceInstance = ServiceHelper.GetServiceInstance("HrJobProcess", DetectorClass.Local);
                if (m_serviceInstance == null)
                {
                    // A missing service returns an empty result, with no flags set by this method.
                    return oRes;
                }
                // The bool from StartService chooses between the success and failure messages;
                // both failure paths share resource key 013004050840.
                if (ServiceHelper.StartService(m_serviceInstance))
                {
                    oRes.Message.Add(ResManager.LoadKDString("已成功启动服务[HrJobProcess]。", "013004050839", SubSystemType.Tools));
                    oRes.WorkStatus = true;
                    oRes.IsSuccessful = true;
                }
                else
                {
                    oRes.Message.Add(ResManager.LoadKDString("HrJobProcess启动失败", "013004050840", SubSystemType.Tools));
                    oRes.WorkStatus = false;
                    oRes.IsSuccessful = false;
                }
            }
            catch (Exception ex)
            {
                oRes.Message.Add(ResManager.LoadKDString("HrJobProcess启动失败。", "013004050840", SubSystemType.Tools));
                oRes.ErrorMessage = ex.Message;
                oRes.WorkStatus = false;
                oRes.IsSuccessful = false;
            }
            return oRes;
        }

    }
}
