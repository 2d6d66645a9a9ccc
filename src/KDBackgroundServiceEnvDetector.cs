/*
 * Reports and repairs the running state of the local Windows service named KDBackgroundService.
 * Check and Repair each look the service up afresh through ServiceHelper and store it in
 * m_serviceInstance, so neither depends on the other having run first. Check passes when the
 * service exists and is not stopped. Repair tries to start it and reports whether the start
 * succeeded.
 */
using K3CloudAssistant.Common;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Management;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// KDBackgroundService服务检测器
    /// </summary>
    public class KDBackgroundServiceEnvDetector : AbstractEnvDetector
    {
        /// <summary>
        /// Holds the service object from the latest Check or Repair call. It is overwritten on
        /// every call and never read across calls.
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
                m_serviceInstance = ServiceHelper.GetServiceInstance("KDBackgroundService", DetectorClass.Local);
                if (m_serviceInstance != null)
                {
                    // The State value is lower-cased and compared only with "stopped", so any
                    // other state, such as a pending one, takes the success branch.
                    if (m_serviceInstance["State"].ToString().ToLower() == "stopped")
                    {
                        // A stopped service adds a message but does not set IsSuccessful, which
                        // keeps WorkResult's initial value.
                        workResult.Message.Add(ResManager.LoadKDString("服务[KDBackgroundService]被禁用。", "013004050835", SubSystemType.Tools));
                    }
                    else
                    {
                        workResult.IsSuccessful = true;
                        workResult.Message.Add(ResManager.LoadKDString("服务[KDBackgroundService]已正常启动。", "013004050836", SubSystemType.Tools));
                    }
                }
                else
                {
                    // A missing service is reported only through Message; WorkStatus is still set
                    // to true below because the lookup itself completed.
                    workResult.Message.Add(ResManager.LoadKDString("服务[KDBackgroundService]不存在。", "013004050837", SubSystemType.Tools));
                }
                workResult.WorkStatus = true;

            }
            catch (Exception e)
            {
                // WorkStatus false here means the state could not be read at all. Only the
                // exception's Message text is kept.
                workResult.Message.Add(ResManager.LoadKDString("检测服务[KDBackgroundService]状态失败。", "013004050838", SubSystemType.Tools));
                workResult.ErrorMessage = e.Message;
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
                m_serviceInstance = ServiceHelper.GetServiceInstance("KDBackgroundService", DetectorClass.Local);
                // When the service does not exist, the result is returned with no message and no
                // status assigned.
                if (m_serviceInstance == null)
                {
                    return workResult;
                }
                // The same lookup result is passed straight to StartService, which decides success
                // by its boolean return.
                if (ServiceHelper.StartService(m_serviceInstance))
                {
                    workResult.Message.Add(ResManager.LoadKDString("已成功启动服务[KDBackgroundService]。", "013004050839", SubSystemType.Tools));
                    workResult.WorkStatus = true;
                    workResult.IsSuccessful = true;
                    return workResult;
                }
                else
                {
                    workResult.Message.Add(ResManager.LoadKDString("KDBackgroundService修复失败。", "013004050840", SubSystemType.Tools));
                    workResult.WorkStatus = false;
                    workResult.IsSuccessful = false;
                }
            }
            catch (Exception e)
            {
                workResult.Message.Add(ResManager.LoadKDString("KDBackgroundService修复失败。", "013004050840", SubSystemType.Tools));
                workResult.ErrorMessage = e.Message;
                workResult.WorkStatus = false;
                workResult.IsSuccessful = false;
            }

            return workResult;
        }
    }
}
