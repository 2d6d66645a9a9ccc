/*
 * Checks whether HrmsSystem.dll appears under HKLM\SOFTWARE\Classes by searching the registry with
 * reg query, and registers it with regsvr32 on repair. Both methods go through
 * WindowsHelper.RunCmd and judge success from its text output or from the absence of an exception.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Management;
using System.Windows.Forms;
namespace K3CloudAssistant.Common
{
    /// <summary>
    /// 检查HrmsSystem组件是否已注册
    /// </summary>	
    public class HrmssystemEnvDetector : AbstractEnvDetector
    {
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            this.sImg = "app";
        }

        public override WorkResult Check(List<EnvDetectorClass> deteClass)
        {
            WorkResult res = new WorkResult();
            // Starts as successful; only the zero-match text below turns it false.
            res.IsSuccessful = true;
            try
            {
                string sql = "reg query HKLM\\SOFTWARE\\Classes /s /f HrmsSystem.dll";
                var result = WindowsHelper.RunCmd(sql);
                // This matches reg query's localized zero-match summary, so output in another
                // language, or an empty string, is reported as registered.
                if (result.Contains("找到 0 匹配"))
                {
                    res.IsSuccessful = false;
                    res.Message.Add("HrmsSystem组件没有注册");
                }
                else
                {
                    res.Message.Add("HrmsSystem组件已注册");
                }
                res.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("HrmssystemEnvDetector->Check", ex);
                res.Message.Clear();
                res.IsSuccessful = false;
                res.WorkStatus = false;
                res.ErrorMessage = "检测hrmssystem组件发生错误:" + ex;
            }
            return res;
        }

        public override WorkResult Repair(List<EnvDetectorClass> deteClass)
        {

            WorkResult res = new WorkResult();
            res.Message.Clear();
            try
            {               
                // /s suppresses regsvr32 dialogs. The K3 path is joined with no separator added,
                // so it must end with a backslash.
                string sql = "regsvr32 /s \"" + CCheckHelper.GetK3Path() + "KDHR\\HrmsSystem.dll\"";
                WindowsHelper.RunCmd(sql);
                // Success is reported whenever RunCmd does not throw; the command output is not
                // checked.
                res.Message.Add("hrmssystem组件已注册");
                res.IsSuccessful = true;
                res.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("HrmssystemEnvDetector->Repair:", ex);
                res.Message.Clear();
                res.IsSuccessful = false;
                res.WorkStatus = false;
                res.ErrorMessage = "修复hrmssystem组件发生错误:" + ex;
            }
            return res;
        }
    }
}
