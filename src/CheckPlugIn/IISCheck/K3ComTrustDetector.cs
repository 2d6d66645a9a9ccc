/*
 * Reports how the middle-tier and web server components are registered. The verdict rests only on
 * whether the App and WebServer option configs name different machines. Both outcomes are
 * successes that need no repair; only an exception gives a failed check with manual repair. Repair
 * returns null.
 */
using System;
using System.Collections.Generic;

namespace K3CloudAssistant.Common.CheckPlugIn.IISCheck
{
    /// <summary>
    /// 应用服务器没有采用信任模式
    /// </summary>
    public class K3ComTrustDetector : AbstractDetector
    {
        private DetectorClass dc;
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult workResult = new WorkResult();
            if (deteClass.Count > 0)
            {
                this.dc = deteClass[0];
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                {
                    dc = DetectorClass.Local;
                }
            }
            try
            {
                // The machine names are compared as case-sensitive strings. Different names are
                // read as trust-mode registration; equal names mean both roles run on one machine,
                // and the check is skipped with a success.
                OptionConfig optionConfigApp = ConfigInfo.GetOptionConfig(DetectorClass.App);
                OptionConfig optionConfigWeb = ConfigInfo.GetOptionConfig(DetectorClass.WebServer);
                //不同机器为信任模式
                if (optionConfigApp.MachineName != optionConfigWeb.MachineName)//信任模式
                {
                    workResult.Message.Add("中间层与Web服务器组件均采用信任方式注册。");
                    m_repairMode = enu_RepairMode.None;
                    workResult.IsSuccessful = true;
                }
                else
                {
                    workResult.Message.Add("中间层与Web服务器未分开部署，无需检测组件注册方式。");
                    m_repairMode = enu_RepairMode.None;
                    workResult.IsSuccessful = true;
                }
                workResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                workResult.Message.Add("检测组件注册方式失败。");
                this.m_repairMode = enu_RepairMode.Manual ;

                workResult.ErrorMessage = ex.Message;
                workResult.IsSuccessful = false;
                workResult.WorkStatus = false;
            }
            return workResult;
        }

        public override WorkResult Repair(string sName)
        {
            return null;
        }
    }
}
