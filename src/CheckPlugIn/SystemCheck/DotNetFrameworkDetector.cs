/*
 * Checks whether .NET Framework v2.0.50727 is installed on the machine picked by the first entry
 * of deteClass, falling back to the local machine, and returns a WorkResult whose IsSuccessful
 * reflects the installation while WorkStatus reflects whether the check itself ran. Each outcome
 * also sets the inherited m_repairMode: None when found, Manual otherwise.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace K3CloudAssistant.Common.CheckPlugIn.SystemCheck
{
    /// <summary>
    /// .Net 框架检测
    /// </summary>
    public class DotNetFrameworkDetector : AbstractDetector
    {
        /// <summary>
        /// 检测是否已安装Microsoft .NET Framework v2.0.50727,已安装返回成功
        /// </summary>
        /// <param name="deteClass">检测类型</param>
        /// <param name="sName">程序集名称</param>
        /// <returns></returns>
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult result = new WorkResult();

            // Local is used when deteClass is empty; otherwise only the first entry is taken and
            // later entries are ignored.
            DetectorClass detectorClass = DetectorClass.Local;
            if ((deteClass).Count > 0)
            {
                detectorClass = (deteClass)[0];
                // A target configured as the local host is queried as Local; for example, a first
                // entry of DataServer whose option config has IsLocalHost true becomes Local.
                if (ConfigInfo.GetOptionConfig(detectorClass).IsLocalHost)
                {
                    detectorClass = DetectorClass.Local;
                }
            }

            try
            {
                bool temp = SystemInfoHelper.IsDotNetFxInstalled(FrameworkVersion.Fx20, detectorClass);
                if (temp)
                {
                    result.Message.Add(ResManager.LoadKDString("Microsoft .NET Framework v2.0.50727 已安装。",
                        "013002050856", SubSystemType.Tools));
                    m_repairMode = enu_RepairMode.None;
                    result.IsSuccessful = true;
                }
                else
                {
                    result.Message.Add(ResManager.LoadKDString("没有安装Microsoft .NET Framework v2.0.50727未安装",
                        "013002050857", SubSystemType.Tools));
                    m_repairMode = enu_RepairMode.Manual;
                    result.IsSuccessful = false;
                }
                // WorkStatus true means the lookup completed, whether or not the framework was
                // found.
                result.WorkStatus = true;

            }

            catch (Exception ex)
            {
                result.Message.Add(ResManager.LoadKDString("检测Microsoft .NET Framework v2.0.50727 失败。",
                    "013002050858", SubSystemType.Tools));
                // An exception from the lookup or from loading a message lands here, leaving
                // WorkStatus false so callers can tell a failed check from a missing framework.
                result.ErrorMessage = ex.Message;
                result.WorkStatus = false;
                result.IsSuccessful = false;
                m_repairMode = enu_RepairMode.Manual;
            }

            return result;
        }

        public override WorkResult Repair(string sName)
        {
            // Returns null, so callers get no WorkResult from a repair request.
            return null;
        }




    }
}
