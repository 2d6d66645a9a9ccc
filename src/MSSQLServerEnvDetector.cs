/*
 * Reports and restores the state of the Windows service named MSSQLSERVER on the local machine.
 * Check and Repair each fetch the service again through ServiceHelper into the shared
 * m_serviceInstance field, so neither depends on the other having run first. Check treats only a
 * stopped state as a fault. Repair tries to start the service and reports whether that worked.
 */
using System;
using System.Collections.Generic;

using System.Management;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// SqlServer服务环境修复类
    /// </summary>
    public class MSSQLServerEnvDetector : AbstractEnvDetector
    {
        /// <summary>
        /// Sets the "SQL" image on top of the base defaults. Unlike the port and install detectors
        /// here, it does not force the repair mode to Manual.
        /// </summary>
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            sImg = "SQL";
        }
        
        /// <summary>
        /// Holds the last service object fetched by Check or Repair. It is overwritten on every
        /// call and is null when the service does not exist.
        /// </summary>
        private ManagementObject m_serviceInstance;

        public override WorkResult Check(List<EnvDetectorClass> deteClass)
        {
            WorkResult rs = new WorkResult();
            try
            {


                m_serviceInstance = ServiceHelper.GetServiceInstance("MSSQLSERVER", DetectorClass.Local);
                if (m_serviceInstance != null)
                {
                    // The state is compared after ToLower, so "Stopped" matches. Every other
                    // state, such as "Running" or a pending state, is reported as started and
                    // successful.
                    if (m_serviceInstance["State"].ToString().ToLower() == "stopped")
                    {
                        rs.Message.Add(ResManager.LoadKDString("服务[MSSQLSERVER]被禁用。", "013004050835", SubSystemType.Tools));
                    }
                    else
                    {
                        rs.IsSuccessful = true;
                        rs.Message.Add(ResManager.LoadKDString("服务[MSSQLSERVER]已正常启动。", "013004050836", SubSystemType.Tools));
                    }
                }
                else
                {
                    rs.Message.Add(ResManager.LoadKDString("服务[MSSQLSERVER]不存在。", "013004050837", SubSystemType.Tools));
                }
                // WorkStatus true means the check itself completed, even when the service is
                // stopped or missing. IsSuccessful carries the verdict.
                rs.WorkStatus = true;
            }
            catch (Exception ex)
            {
                rs.Message.Add(ResManager.LoadKDString("检测服务[MSSQLSERVER]状态失败。", "013004050838", SubSystemType.Tools));
                rs.ErrorMessage = ex.Message;
                rs.WorkStatus = false;
            }
            return rs;
        }
        //修复方法
        public override WorkResult Repair(List<EnvDetectorClass> deteClass)
        {
            WorkResult rs = new WorkResult();
            try
            {
                rs.Message.Clear();
                m_serviceInstance = ServiceHelper.GetServiceInstance("MSSQLSERVER", DetectorClass.Local);
                // A missing service returns the freshly built result with no message added, so
                // callers see no explanation for this case.
                if (m_serviceInstance == null)
                {
                    return rs;
                }
                if (ServiceHelper.StartService(m_serviceInstance))
                {
                    rs.Message.Add(ResManager.LoadKDString("已成功启动服务[MSSQLSERVER]。", "013004050839", SubSystemType.Tools));
                    rs.WorkStatus = true;
                    rs.IsSuccessful = true;
                    return rs;
                }
                // Reached only when StartService returned false. The catch below adds the same
                // resource text and also records the exception message.
                rs.Message.Add(ResManager.LoadKDString("服务[MSSQLSERVER]启用失败。", "013004050840", SubSystemType.Tools));
                rs.WorkStatus = false;
                rs.IsSuccessful = false;

            }
            catch (Exception ex)
            {
                rs.Message.Add(ResManager.LoadKDString("服务[MSSQLSERVER]启用失败。", "013004050840", SubSystemType.Tools));
                rs.ErrorMessage = ex.Message;
                rs.WorkStatus = false;
                rs.IsSuccessful = false;
            }
           
            return rs;
        }
    }
}
