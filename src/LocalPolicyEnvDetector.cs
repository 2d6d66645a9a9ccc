/*
 * Combines the forceguest registry check with the four local security policy sub-detectors into
 * one check-and-repair pair. Check first compares
 * HKLM\SYSTEM\CurrentControlSet\Control\Lsa\forceguest with 1. It then runs the blank-password,
 * deny local logon, deny network logon and guest account detectors and gathers every failure's
 * messages. Repair sets forceguest to DWORD 1 when it differs, repairs each sub-rule whose Check
 * fails, and finishes with gpupdate /force. Sub-detectors receive a list holding only
 * EnvDetectorClass.AppServer instead of deteClass.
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
    /// 本地安全策略检测器
    /// </summary>
    public class LocalPolicyEnvDetector : AbstractEnvDetector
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
                // The comparison counts as failed if either IsSuccessful or WorkStatus of its
                // result is false, so a value that cannot be compared is treated like a wrong one.
                WorkResult flag = RegistryHelper.CompRegistryValue(NameEx, RegistryHelper.GetRootRegKey("HKEY_LOCAL_MACHINE")
                    , "SYSTEM\\CurrentControlSet\\Control\\Lsa", "forceguest", "1");
                if (!flag.IsSuccessful || !flag.WorkStatus)
                {
                    m_work.IsSuccessful = false;
                    m_work.Message.Add("网络访问：本地账户的共享和安全模型 未设为仅来宾！");
                }
                // A failed registry comparison does not end the method. The sub-detector checks
                // below still run and append their messages after the forceguest message.
                List<EnvDetectorClass> tempEnvDector = new List<EnvDetectorClass>
                {
                    EnvDetectorClass.AppServer
                };

                //检查“本地安全策略->本地策略->空白密码只对登录到控制台有效”配置
                WorkResult result = new LpEmptyPwdEnvDetector().Check(tempEnvDector);
                // Each sub-check is judged on its own. For example, if only the guest rule fails,
                // IsSuccessful ends false and Message holds just that detector's messages, plus
                // any forceguest message.
                if (!result.IsSuccessful)
                {
                    m_work.IsSuccessful = false;
                    m_work.Message.AddRange(result.Message);
                }

                //检查“本地安全策略->本地策略->拒绝本地登录”配置
                result = new LsaDenyIntLogonEnvDetector().Check(tempEnvDector);
                if (!result.IsSuccessful)
                {
                    m_work.IsSuccessful = false;
                    m_work.Message.AddRange(result.Message);
                }

                //检查“本地安全策略->本地策略->拒绝从网络访问这台计算机”配置
                result = new LsaDenyNetLogonEnvDetector().Check(tempEnvDector);
                if (!result.IsSuccessful)
                {
                    m_work.IsSuccessful = false;
                    m_work.Message.AddRange(result.Message);
                }

                //检查“本地安全策略->本地策略->来宾账户状态”配置
                result = new LpGuestEnvDetector().Check(tempEnvDector);
                if (!result.IsSuccessful)
                {
                    m_work.IsSuccessful = false;
                    m_work.Message.AddRange(result.Message);
                }
                // WorkStatus reports that every check ran, not that every check passed.
                m_work.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("LocalPolicyEnvDetector->Check", ex);
                // Clearing here also drops the messages of checks that finished before the
                // exception.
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
                // The registry write happens before any sub-rule repair, and only when the
                // comparison failed.
                if (!flag.IsSuccessful || !flag.WorkStatus)
                {
                    // Unlike the sub-rules, a forceguest write is not re-checked afterwards and
                    // adds no message to the result.
                    RegistryHelper.SetLocalRegistryValue(Registry.LocalMachine
                            , "SYSTEM\\CurrentControlSet\\Control\\Lsa", "forceguest", 1, RegistryValueKind.DWord);
                }

                List<EnvDetectorClass> tempEnvDector = new List<EnvDetectorClass>
                {
                    EnvDetectorClass.AppServer
                };

                //检查“本地安全策略->本地策略->空白密码只对登录到控制台有效”配置
                LpEmptyPwdEnvDetector lpEmptyPwdDete = new LpEmptyPwdEnvDetector();
                WorkResult result = lpEmptyPwdDete.Check(tempEnvDector);
                // Check-then-repair: a compliant rule is never repaired and adds nothing to the
                // result.
                if (!result.IsSuccessful)
                {
                    result = lpEmptyPwdDete.Repair(tempEnvDector);
                    // A successful repair leaves no trace in Message. A failed one turns
                    // IsSuccessful false and contributes only the repair's messages, not the
                    // check's.
                    if (!result.IsSuccessful)
                    {
                        m_work.IsSuccessful = false;
                        m_work.Message.AddRange(result.Message);
                    }
                }

                //修复“本地安全策略->本地策略->拒绝本地登录”配置
                LsaDenyIntLogonEnvDetector LsaDenyIntLogonDete = new LsaDenyIntLogonEnvDetector();
                result = LsaDenyIntLogonDete.Check(tempEnvDector);
                if (!result.IsSuccessful)
                {
                    result = LsaDenyIntLogonDete.Repair(tempEnvDector);
                    // Failures are collected without stopping, so the network-logon and guest
                    // rules are still attempted after this one fails.
                    if (!result.IsSuccessful)
                    {
                        m_work.IsSuccessful = false;
                        m_work.Message.AddRange(result.Message);
                    }
                }

                //检查“本地安全策略->本地策略->拒绝从网络访问这台计算机”配置
                LsaDenyNetLogonEnvDetector denyNetLogonEnvDete = new LsaDenyNetLogonEnvDetector();
                result = denyNetLogonEnvDete.Check(tempEnvDector);
                if (!result.IsSuccessful)
                {
                    result = denyNetLogonEnvDete.Repair(tempEnvDector);
                    if (!result.IsSuccessful)
                    {
                        m_work.IsSuccessful = false;
                        m_work.Message.AddRange(result.Message);
                    }
                }

                //修复“本地安全策略->本地策略->来宾账户状态”配置
                LpGuestEnvDetector lpGuestDete = new LpGuestEnvDetector();
                result = lpGuestDete.Check(tempEnvDector);
                if (!result.IsSuccessful)
                {
                    result = lpGuestDete.Repair(tempEnvDector);
                    if (!result.IsSuccessful)
                    {
                        m_work.IsSuccessful = false;
                        m_work.Message.AddRange(result.Message);
                    }
                }

                // Always the final step, after the registry write and any sub-rule repairs, so
                // every change made above is applied.
                WindowsHelper.RunCmd("gpupdate /force");
                m_work.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("LocalPolicyEnvDetector->Repair:", ex);
                m_work.Message.Clear();
                m_work.IsSuccessful = false;
                m_work.WorkStatus = false;
                // ErrorMessage gets the full exception text, stack trace included, while Message
                // stays empty.
                m_work.ErrorMessage = "修复本地安全策略配置发生错误:" + ex;
            }

            return m_work;
        }
    }
}
