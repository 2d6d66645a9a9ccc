/*
 * Checks and sets the ASP enableParentPaths option in IIS. Check and Repair both first require IIS
 * on the local machine and report its absence as a completed but failed result. Check takes its
 * verdict from IISHelper.GetIISRestrict, while Repair writes the setting through
 * Microsoft.Web.Administration.
 */
using System;
using System.Collections.Generic;
using Microsoft.Web.Administration;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// IIS的ASP启用父路径检测
    /// </summary>
    public class AspParentPathsEnvDetector : AbstractEnvDetector
    {
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            sImg = "iis";
        }

        public override WorkResult Check(List<EnvDetectorClass> deteClass)
        {
            WorkResult m_work = new WorkResult();
            try
            {
                //服务器必须安装IIS
                if (!IISHelper.IsIISInstalled(DetectorClass.Local))
                {
                    // WorkStatus true with IsSuccessful false means the check ran and failed, so
                    // callers show Fail rather than Error.
                    m_work.WorkStatus = true;
                    m_work.IsSuccessful = false;
                    m_work.Message.Add("IIS未开启,检测不通过");
                    return m_work;
                }

                // A true result from GetIISRestrict is reported as parent paths enabled, and false
                // as not enabled.
                m_work.IsSuccessful = IISHelper.GetIISRestrict();
                m_work.Message.Add(m_work.IsSuccessful ? "ASP父路径已启用" : "ASP父路径未启用");
                m_work.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("AspParentPathsEnvDetector->Check", ex);
                m_work.Message.Clear();
                m_work.IsSuccessful = false;
                m_work.WorkStatus = false;
                m_work.ErrorMessage = "检查ASP父路径发生错误:" + ex;
            }
            return m_work;
        }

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

                // ServerManager reads and writes applicationHost.config, and an edit only reaches
                // the file through CommitChanges; without that call the change is lost when the
                // manager is disposed.
                using (ServerManager serverManager = new ServerManager())
                {
                    // The location path writes the setting for Default Web Site only, so other
                    // sites are not changed by this call.
                    serverManager.GetApplicationHostConfiguration().GetSection("system.webServer/asp", "Default Web Site").SetAttributeValue("enableParentPaths", true);
                    serverManager.CommitChanges();
                }
                // A successful repair adds no message, unlike every other outcome.
                m_work.IsSuccessful = true;
                m_work.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("AspParentPathsEnvDetector->Repair:", ex);
                m_work.Message.Clear();
                m_work.IsSuccessful = false;
                m_work.WorkStatus = false;
                m_work.ErrorMessage = "修复ASP父路径发生错误:" + ex;
            }
            return m_work;
        }
    }
}
