/*
 * Environment check for the local IISADMIN Windows service. Check looks the service up through
 * ServiceHelper and reports whether it is stopped, running, or absent. Repair tries to start it.
 * Both methods ignore the passed detector list and always query the local machine. In the result,
 * WorkStatus says whether the check itself completed, while IsSuccessful says whether the service
 * is in the wanted state.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace K3CloudAssistant.Common
{
    public class IISADMINEnvDetector : AbstractEnvDetector
    {
        private ManagementObject m_serviceInstance;

        public override void setDefaultVal()
        {
            base.setDefaultVal();
            // Sets the image key used when showing this detector, after the base class sets its
            // defaults.
            sImg = "AppPool";

        }
        public override WorkResult Check(List<EnvDetectorClass> deteClass)
        {
            WorkResult result = new WorkResult();
            try
            {
                result.Message.Clear();              
                // The instance is fetched again on every call, so Repair and Check never rely on a
                // stale service state.
                m_serviceInstance = ServiceHelper.GetServiceInstance("IISADMIN",DetectorClass.Local);
                if (m_serviceInstance != null)
                {
                    #region 检查服务是否启动
                    // Only the exact state "Stopped" counts as a failure. Any other state, such as
                    // a pending or paused state, is reported as started.
                    if (m_serviceInstance["State"].ToString().ToLower() == "stopped")
                    {
                        result.Message.Add(ResManager.LoadKDString("服务[IISADMIN]被禁用。", "013004050835", SubSystemType.Tools));
                    }
                    else
                    {
                        result.IsSuccessful = true;
                        result.Message.Add(ResManager.LoadKDString("服务[IISADMIN]已正常启动。", "013004050836", SubSystemType.Tools));
                    }
                    #endregion
                }
                else
                {
                    result.Message.Add(ResManager.LoadKDString("服务[IISADMIN]不存在。", "013004050837", SubSystemType.Tools));
                    
                }    

               
                // This is reached whether or not the service exists, so only an exception leaves
                // WorkStatus false.
                result.WorkStatus = true;
            }
            catch (Exception ex)
            {
                result.Message.Add(ResManager.LoadKDString("检测服务[IISADMIN]状态失败。", "013004050838", SubSystemType.Tools));
                result.ErrorMessage = ex.Message;
                result.WorkStatus = false;
            }
            return result;
        }

        public override WorkResult Repair(List<EnvDetectorClass> deteClass)
        {
            WorkResult result = new WorkResult();
            try 
            {
                m_serviceInstance = ServiceHelper.GetServiceInstance("IISADMIN", DetectorClass.Local);
                if (m_serviceInstance == null)
                {
                    // When the service is missing, Repair returns a new WorkResult with no message
                    // and its default flags.
                    return result;
                }
                else
                {
                    // Success depends only on what ServiceHelper.StartService returns; the service
                    // state is not read again afterwards.
                    if (ServiceHelper.StartService(m_serviceInstance))
                    {                        
                        result.Message.Add(ResManager.LoadKDString("已成功启动服务[IISADMIN]。", "013004050839", SubSystemType.Tools));
                        result.WorkStatus = true;
                        result.IsSuccessful = true;
                        return result;
                    }
                    else
                    {
                        result.Message.Add(ResManager.LoadKDString("IISADMIN启动失败。", "013004050840", SubSystemType.Tools));
                        result.WorkStatus = false;
                        result.IsSuccessful = false;
                    }
                }

            }
            catch (Exception ex)
            {
                result.Message.Add(ResManager.LoadKDString("IISADMIN启动失败。", "013004050840", SubSystemType.Tools));
                result.ErrorMessage = ex.Message;
                result.WorkStatus = false;
                result.IsSuccessful = false;
            }
            return result;
        }
    }
}
