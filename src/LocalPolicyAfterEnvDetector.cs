/*
 * Checks and sets the registry value forceguest under HKLM\SYSTEM\CurrentControlSet\Control\Lsa,
 * expecting it to equal 1. Check compares the value through RegistryHelper and adds one message
 * when it differs. Repair writes the value as DWORD 1 when needed and then forces a group policy
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.Security;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.DirectoryServices;
using System.Management;
using System.ServiceProcess;
using log4net;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// 本地安全策略修复后检测器
    /// </summary>
    public class LocalPolicyAfterEnvDetector : AbstractEnvDetector
    {
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            sImg = "LocalPolicy";
        }

        /// <summary>
        /// 检查
        /// </summary>
        /// <param name="deteClass"></param>
        /// <returns></returns>
        public override WorkResult Check(List<EnvDetectorClass> deteClass)
        {
            WorkResult m_work = new WorkResult();
            try
            {
                m_work.IsSuccessful = true;
                // Both IsSuccessful and WorkStatus of the comparison are tested, so a value that
                // could not be compared counts as not set, just like a wrong one.
                WorkResult flag = RegistryHelper.CompRegistryValue(NameEx, RegistryHelper.GetRootRegKey("HKEY_LOCAL_MACHINE")
                    , "SYSTEM\\CurrentControlSet\\Control\\Lsa", "forceguest", "1");
                if (!flag.IsSuccessful || !flag.WorkStatus)
                {
                    m_work.IsSuccessful = false;
                    m_work.Message.Add("网络访问：本地账户的共享和安全模型 未设为仅来宾！");
                }
                // WorkStatus is true whenever no exception occurred, whatever value the registry
                // held.
                m_work.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("LocalPolicyAfterEnvDetector->Check", ex);
                m_work.Message.Clear();
                m_work.IsSuccessful = false;
                m_work.WorkStatus = false;
                m_work.ErrorMessage = "检查本地安全策略配置发生错误:" + ex;
            }
            return m_work;
        }

        /// <summary>
        /// 修复
        /// </summary>
        /// <param name="deteClass"></param>
        /// <returns></returns>
        public override WorkResult Repair(List<EnvDetectorClass> deteClass)
        {
            WorkResult m_work = new WorkResult();
            try
            {
                m_work.Message.Clear();
                m_work.IsSuccessful = true;
                WorkResult flag = RegistryHelper.CompRegistryValue(NameEx, RegistryHelper.GetRootRegKey("HKEY_LOCAL_MACHINE")
                    , "SYSTEM\\CurrentControlSet\\Control\\Lsa", "forceguest", "1");
                // Repeats Check's comparison, so a value already equal to 1 is not rewritten.
                if (!flag.IsSuccessful || !flag.WorkStatus)
                {
                    // Runs only when the comparison failed, for example when the value is 0 or
                    // missing. It stores 1 as a DWORD.
                    RegistryHelper.SetLocalRegistryValue(Registry.LocalMachine
                            , "SYSTEM\\CurrentControlSet\\Control\\Lsa", "forceguest", 1, RegistryValueKind.DWord);
                }
                // The policy refresh runs on every repair, even when no value was written.
                WindowsHelper.RunCmd("gpupdate /force");
                // Success here means the steps finished without throwing; the value is not read
                // back afterwards.
                m_work.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("LocalPolicyAfterEnvDetector->Repair:", ex);
                m_work.Message.Clear();
                m_work.IsSuccessful = false;
                m_work.WorkStatus = false;
                m_work.ErrorMessage = "修复本地安全策略配置发生错误:" + ex;
            }
            return m_work;
        }
    }
}
