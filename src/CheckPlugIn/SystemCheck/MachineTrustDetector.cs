/*
 * Checks whether the target machine is set as a trusted site and can set it. Check resolves the
 * target into the dc field, asks RegistryHelper.GetHostTrustPint and picks Auto repair when the
 * answer is false. Repair passes the same dc to RegistryHelper.SetHostTrustPint. dc is only
 * assigned inside Check, so Repair should follow a Check on the same instance.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Management;

namespace K3CloudAssistant.Common.CheckPlugIn.SystemCheck
{
    /// <summary>
    /// 本机是否设置为信任级站点插件
    /// </summary>
    public class MachineTrustDetector : AbstractDetector
    {
        /// <summary>
        /// Target resolved by Check and reused by Repair. An empty deteClass leaves it unchanged.
        /// </summary>
        DetectorClass dc;
        /// <summary>
        /// 本机是否设置为IE的信任级站点
        /// </summary>
        /// <param name="deteClass"></param>
        /// <param name="sName"></param>
        /// <returns></returns>
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult Wr = new WorkResult();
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
                // Any exception from the registry lookup is caught below, with WorkStatus false
                // and Manual repair.
                if (RegistryHelper.GetHostTrustPint(dc))
                {
                    Wr.Message.Add("已设置目标机器为信任站点。");
                    m_repairMode = enu_RepairMode.None;
                    Wr.IsSuccessful = true;
                }
                else
                {
                    Wr.Message.Add("未设置目标机器为信任站点");
                    m_repairMode = enu_RepairMode.Auto;
                    Wr.IsSuccessful = false;
                }
                Wr.WorkStatus = true;
            }
            catch (System.Exception ex)
            {
                Wr.IsSuccessful = false;
                Wr.ErrorMessage = ex.Message;
                Wr.Message.Add("目标机器是否为IE的信任站点检测失败。");
                Wr.WorkStatus = false;
                m_repairMode = enu_RepairMode.Manual;
            }
            return Wr;
        }
        /// <summary>
        /// 当不是信任站点时进行自动修复
        /// </summary>
        /// <param name="sName"></param>
        /// <returns></returns>
        public override WorkResult Repair(string sName)
        {
            WorkResult Wr = new WorkResult();            
            // An empty string from SetHostTrustPint means success. Any other text is the error and
            // is copied into ErrorMessage. WorkStatus is not set on either path.
            string strErrorMessage= RegistryHelper.SetHostTrustPint(dc);
            if (strErrorMessage=="")
            {               
                Wr.IsSuccessful = true ;
                return Wr;
            }
            else
            {
                Wr.IsSuccessful = false;
                Wr.ErrorMessage = strErrorMessage;
                return Wr;
            }
        }
    }
}
