/*
 * Checks whether Windows Imaging Component is installed on the resolved target.
 * RegistryHelper.GetWICVersion reads a DisplayName value, and the check passes only when it equals
 * "Windows Imaging Component" exactly. Any other value fails with Manual repair. Read errors fail
 * with WorkStatus false. Repair returns null.
 */
using System;
using System.Collections.Generic;


using Microsoft.Win32;
using Microsoft.Web.Administration;


namespace K3CloudAssistant.Common.CheckPlugIn.SystemCheck
{
    /// <summary>
    /// WIC插件
    /// </summary>
    public class WICDetector : AbstractDetector
    {
        /// <summary>
        /// 检测
        /// </summary>
        /// <param name="deteClass">检测类型</param>
        /// <param name="sName"></param>
        /// <returns>返回一个结果集</returns>
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult Wr = new WorkResult();
            DetectorClass dc = DetectorClass.Local;
            if (deteClass.Count > 0)
            {
                dc = deteClass[0];
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                {
                    dc = DetectorClass.Local;
                }
            }
            try
            {
                // The string comparison is exact and case-sensitive. A null or differently spelled
                // DisplayName falls to the not-installed branch.
                if (RegistryHelper.GetWICVersion("DisplayName", dc) == "Windows Imaging Component")
                {
                    Wr.Message.Add("WIC组件已安装。");
                    m_repairMode = enu_RepairMode.None;
                    Wr.IsSuccessful = true;
                }
                else
                {                   
                    Wr.Message.Add("WIC组件 未安装。");
                    Wr.IsSuccessful = false;
                    m_repairMode = enu_RepairMode.Manual;
                }
                Wr.WorkStatus = true;
            }
            catch (Exception ex)
            {
                m_repairMode = enu_RepairMode.Manual;
                Wr.IsSuccessful = false;
                Wr.WorkStatus = false;
                Wr.Message.Add("WIC组件是否安装检测异常！");
                Wr.ErrorMessage =ex.Message;
            }
            return Wr;
        }
        /// <summary>
        /// 安装WIC
        /// </summary>
        /// <param name="sName"></param>
        /// <returns></returns>
        public override WorkResult Repair(string sName)
        {
            return null;
        }
    }
}
