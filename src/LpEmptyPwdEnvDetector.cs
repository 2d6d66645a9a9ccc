/*
 * Checks and repairs the LimitBlankPasswordUse value under the LSA registry key, which this
 * detector wants set to 0. Check and Repair run the same RegistryHelper comparison, so Repair
 * writes only when Check would fail. Afterwards Repair runs gpupdate /force whatever the
 * comparison found.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace K3CloudAssistant.Common
{
    public class LpEmptyPwdEnvDetector : AbstractEnvDetector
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
                workResult.IsSuccessful = true;
                // IsSuccessful is preset true and is cleared when either flag on the comparison
                // result is false, so a comparison that could not run also fails the check.
                WorkResult compRes = RegistryHelper.CompRegistryValue(this.NameEx, RegistryHelper.GetRootRegKey("HKEY_LOCAL_MACHINE"), @"SYSTEM\CurrentControlSet\Control\Lsa", "LimitBlankPasswordUse", "0");
                if (!compRes.IsSuccessful || !compRes.WorkStatus)
                {
                    workResult.IsSuccessful = false;
                    workResult.Message.Add("账户：使用空白密码密码的本地账户只允许进行控制台登录 未设为禁用！");
                }
                workResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("LocalPolicyEnvDetector->Check", ex);
                workResult.Message.Clear();
                workResult.IsSuccessful = false;
                workResult.WorkStatus = false;
                workResult.ErrorMessage = "检查本地安全策略配置发生错误:" + ex.ToString();//失败没有返回的原因啊
            }
            return workResult;
        }
        public override WorkResult Repair(List<EnvDetectorClass> deteClass)
        {
            WorkResult workResult = new WorkResult();
            try
            {
                WorkResult compRes = RegistryHelper.CompRegistryValue(this.NameEx, RegistryHelper.GetRootRegKey("HKEY_LOCAL_MACHINE"), @"SYSTEM\CurrentControlSet\Control\Lsa", "LimitBlankPasswordUse", "0");
                if (!compRes.IsSuccessful || !compRes.WorkStatus)
                {
                    // Written as a DWORD 0 on the same key and value name that the comparison
                    // read.
                    RegistryHelper.SetLocalRegistryValue(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\Lsa", "LimitBlankPasswordUse", 0,RegistryValueKind.DWord);
                }
                // gpupdate runs even when nothing was written, and its return is not used, so
                // Repair reports success once the calls return without throwing.
                WindowsHelper.RunCmd("gpupdate /force");
                workResult.IsSuccessful = true;
                workResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("LocalPolicyEnvDetector->Repair:", ex);
                workResult.Message.Clear();
                workResult.IsSuccessful = false;
                workResult.WorkStatus = false;
                workResult.ErrorMessage = "修复本地安全策略配置发生错误:" + ex.ToString();//失败没有返回的原因啊
            }
            return workResult;
        }
    }
}
