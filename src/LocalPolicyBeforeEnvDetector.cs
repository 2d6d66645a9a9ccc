/*
 * Aggregates four local security policy detectors: blank-password console-only logon, deny local
 * logon, deny network logon and guest account status. Check runs each sub-detector's Check and
 * merges the messages of those that fail. Repair runs Check for each rule and calls its Repair
 * only when that check fails. Every sub-detector receives a list holding only
 * EnvDetectorClass.AppServer, and the deteClass argument is not used. Repair ends with gpupdate
 * /force.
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
    /// 本地安全策略修复前检测器
    /// </summary>
    public class LocalPolicyBeforeEnvDetector : AbstractEnvDetector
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
                // Built once and passed to all four sub-detector calls in place of the caller's
                // deteClass.
                List<EnvDetectorClass> tempEnvDector = new List<EnvDetectorClass>
                {
                    EnvDetectorClass.AppServer
                };

                //检查“本地安全策略->本地策略->空白密码只对登录到控制台有效”配置
                WorkResult result = new LpEmptyPwdEnvDetector().Check(tempEnvDector);
                // Only IsSuccessful of each sub-result is tested. A failing check does not stop
                // the later ones, so messages accumulate in the order LpEmptyPwd, LsaDenyIntLogon,
                // LsaDenyNetLogon, LpGuest.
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
                // Set after all four checks, so WorkStatus is true even when some of them failed.
                // It is false only when an exception reaches the catch.
                m_work.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("LocalPolicyBeforeEnvDetector->Check", ex);
                // An exception discards the messages already collected from earlier sub-detectors.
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
                // The same single-entry list is shared by every Check and Repair call below.
                List<EnvDetectorClass> tempEnvDector = new List<EnvDetectorClass>
                {
                    EnvDetectorClass.AppServer
                };

                //检查“本地安全策略->本地策略->空白密码只对登录到控制台有效”配置
                LpEmptyPwdEnvDetector lpEmptyPwdDete = new LpEmptyPwdEnvDetector();
                WorkResult result = lpEmptyPwdDete.Check(tempEnvDector);
                // A rule is repaired only when its own Check fails, so rules that already comply
                // are left untouched.
                if (!result.IsSuccessful)
                {
                    result = lpEmptyPwdDete.Repair(tempEnvDector);
                    // The check result is replaced by the repair result. If the repair succeeds,
                    // this rule adds no message; if it fails, only the repair's messages are kept.
                    if (!result.IsSuccessful)
                    {
                        // A failed repair marks the whole result as failed, but the remaining
                        // rules are still processed.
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

                // Runs after all four rules whatever their outcome, so any changes made above take
                // effect.
                WindowsHelper.RunCmd("gpupdate /force");
                // WorkStatus true means the sequence completed, not that every repair succeeded;
                // IsSuccessful carries that.
                m_work.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("LocalPolicyBeforeEnvDetector->Repair:", ex);
                m_work.Message.Clear();
                m_work.IsSuccessful = false;
                m_work.WorkStatus = false;
                m_work.ErrorMessage = "修复本地安全策略配置发生错误:" + ex;
            }

            return m_work;
        }
    }
}
