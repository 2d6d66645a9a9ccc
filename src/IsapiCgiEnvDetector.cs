/*
 * Checks and repairs the IIS ISAPI and CGI restriction list in applicationHost.config. Check and
 * Repair both first require IIS to be installed on the local machine. Each then opens the
 * isapiCgiRestriction section through a ServerManager that is disposed when its block ends. Check
 * reports only entries for aspnet_isapi.dll or \inetsrv\asp.dll that are not allowed, while Repair
 * marks every entry in the section as allowed and commits. In the returned WorkResult, WorkStatus
 * says whether the detection itself ran and IsSuccessful whether the setting is acceptable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.DirectoryServices;
using System.Management;
using System.ServiceProcess;
using log4net;
using Microsoft.Web.Administration;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// ISAPI与CGI限制IIS检测器
    /// </summary>
    public class IsapiCgiEnvDetector : AbstractEnvDetector
    {
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            // Runs after the base defaults, so this image key is the value left in sImg.
            sImg = "iis";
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
                //服务器必须安装IIS
                if (!IISHelper.IsIISInstalled(DetectorClass.Local))
                {
                    // A missing IIS counts as a completed detection (WorkStatus true) with a
                    // failing result, not as an error.
                    m_work.WorkStatus = true;
                    m_work.IsSuccessful = false;
                    m_work.Message.Add("IIS未开启,检测不通过");
                    return m_work;
                }

                //读取IISCGI配置
                using (ServerManager serverManager = new ServerManager())
                {
                    ConfigurationSection isapiCgiRestrictionSection = serverManager.GetApplicationHostConfiguration().GetSection("system.webServer/security/isapiCgiRestriction");
                    ConfigurationElementCollection isapiCgiRestrictionCollection = isapiCgiRestrictionSection.GetCollection();

                    // Starts as passing, and any disallowed matching entry below flips it to
                    // false. An empty collection, or one with no matching paths, therefore passes.
                    m_work.IsSuccessful = true;
                    // Paths are matched by substring, so aspnet_isapi.dll in any framework folder
                    // qualifies. For example, an entry whose path ends in \aspnet_isapi.dll with
                    // allowed false is kept, while the same entry with allowed true is filtered
                    // out.
                    IEnumerable<ConfigurationElement> res = isapiCgiRestrictionCollection.Where(x => x.GetAttribute("path").Value.ToString().Contains("aspnet_isapi.dll") || x.GetAttribute("path").Value.ToString().Contains("\\inetsrv\\asp.dll")).Where(x => !Convert.ToBoolean(x.GetAttribute("allowed").Value));

                    foreach (ConfigurationElement element in res)
                    {
                        m_work.IsSuccessful = false;
                        // Adds one message per disallowed entry, built from that entry's
                        // description attribute.
                        m_work.Message.Add(element.GetAttribute("description").Value + "未启用");
                    }
                }

                m_work.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("IsapiCgiEnvDetector->Check", ex);
                // Drops any partial messages, so a failure carries only ErrorMessage, which holds
                // the whole exception text including its stack trace.
                m_work.Message.Clear();
                m_work.IsSuccessful = false;
                m_work.WorkStatus = false;
                m_work.ErrorMessage = "检查ISAPICgi允许发生错误:" + ex;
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
                //服务器必须安装IIS
                if (!IISHelper.IsIISInstalled(DetectorClass.Local))
                {
                    m_work.WorkStatus = true;
                    m_work.IsSuccessful = false;
                    m_work.Message.Add("IIS未开启,无法修复");
                    return m_work;
                }

                //读取IIS配置
                using (ServerManager serverManager = new ServerManager())
                {
                    ConfigurationSection isapiCgiRestrictionSection = serverManager.GetApplicationHostConfiguration().GetSection("system.webServer/security/isapiCgiRestriction");
                    ConfigurationElementCollection isapiCgiRestrictionCollection = isapiCgiRestrictionSection.GetCollection();

                    //将ISAPIDLL,CGI禁用列表变更为允许
                    foreach (ConfigurationElement element in isapiCgiRestrictionCollection)
                    {
                        // Unlike Check, this allows every entry in the section, not just the two
                        // DLLs that Check looks for.
                        element.SetAttributeValue("allowed", true); //允许
                    }

                    // Nothing is written to applicationHost.config until this commit, so an
                    // exception thrown before it leaves the configuration as it was.
                    serverManager.CommitChanges();
                    m_work.IsSuccessful = true;
                    m_work.WorkStatus = true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("IsapiCgiEnvDetector->Repair:", ex);
                m_work.Message.Clear();
                m_work.IsSuccessful = false;
                m_work.WorkStatus = false;
                m_work.ErrorMessage = "修复ISAPICgi允许发生错误:" + ex;
            }

            return m_work;
        }
    }
}
