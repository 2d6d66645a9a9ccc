/*
 * Reports whether the Guest account is enabled, which this detector treats as the passing state,
 * and enables it on repair. Check exports the local security policy with secedit to lsa.ini in the
 * application directory and reads EnableGuestAccount from the [System Access] section. Repair
 * activates the account with net user rather than editing the policy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace K3CloudAssistant.Common
{
    public class LpGuestEnvDetector : AbstractEnvDetector
    {
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            sImg = "LocalPolicy";

        }
        public override WorkResult Check(List<EnvDetectorClass> deteClass)
        {
            WorkResult workResult = new WorkResult();
            try
            {
                string config = AppDomain.CurrentDomain.BaseDirectory + "lsa.ini";
                // The previous export is deleted first so a failed secedit run cannot leave an old
                // file to be read as current. The other secedit-based detectors write the same
                // lsa.ini path, so their Check calls must not overlap.
                if (File.Exists(config))
                {
                    File.Delete(config);
                }
                WindowsHelper.RunCmd("secedit /export /CFG \"" + config + "\" /quiet");
                IniFileFunc ini = new IniFileFunc(config);

                // Contains("0") is a substring test: a value of "0" means disabled and fails the
                // check, while "1" passes.
                if (ini.IniReadValue("System Access", "EnableGuestAccount").Contains("0"))
                {
                    workResult.IsSuccessful = false;
                    workResult.Message.Add("本地安全策略，账户：来宾账户状态 未启用");
                }
                else
                {
                    workResult.IsSuccessful = true;
                    workResult.Message.Add("本地安全策略，账户：来宾账户状态 已启用");
                }
                workResult.WorkStatus = true;//nt.exe有的时候执行成功返回码就是失败         
            }
            catch (Exception ex)
            {
                LogHelper.Error("LpGuestEnvDetector->Check", ex);
                workResult.Message.Clear();
                workResult.IsSuccessful = false;
                workResult.WorkStatus = false;
                workResult.ErrorMessage = "检查“本地安全策略，账户：来宾账户状态”发生错误:" + ex.ToString();//失败没有返回的原因啊
            }
            return workResult;
        }
        public override WorkResult Repair(List<EnvDetectorClass> deteClass)
        {
            WorkResult workResult = new WorkResult();
            try
            {
                // Success reflects only that the command returned without an exception; the
                // account state is not read back.
                WindowsHelper.RunCmd("net user guest /active:yes");
                workResult.IsSuccessful = true;
                workResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("LpGuestEnvDetector->Repair:", ex);
                workResult.Message.Clear();
                workResult.IsSuccessful = false;
                workResult.WorkStatus = false;
                workResult.ErrorMessage = "修复“本地安全策略，账户：来宾账户状态”发生错误:" + ex.ToString();//失败没有返回的原因啊
            }
            return workResult;
        }
    }
}
