/*
 * Checks and repairs full control for NETWORK SERVICE on one directory of the local machine.
 * GetDirPath supplies the directory and is the only part a subclass needs to change. Check and
 * Repair both report through WorkResult: WorkStatus false means the work itself failed, and
 * IsSuccessful carries the verdict.
 */
using System;
using System.Collections.Generic;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// ASP.NET临时目录权限检测：ASP.NET运行账号[NETWORK SERVICE]须有完全控制权限
    /// </summary>
    public class AspNetPermissionEnvDetector : AbstractEnvDetector
    {
        protected const string sAccount = "NETWORK SERVICE";

        public override void setDefaultVal()
        {
            base.setDefaultVal();
            sImg = "iis";
        }

        /// <summary>
        /// 要检测的目录，找不到时为空
        /// </summary>
        protected virtual string GetDirPath()
        {
            // InstallRoot ends with a backslash, so this gives a path such as
            // C:\Windows\Microsoft.NET\Framework\v4.0.30319\Temporary ASP.NET Files.
            return SystemInfoHelper.GetDotnetFrameworkPath(DetectorClass.Local) + @"v4.0.30319\Temporary ASP.NET Files";
        }

        public override WorkResult Check(List<EnvDetectorClass> deteClass)
        {
            WorkResult rs = new WorkResult();
            try
            {
                string sPath = GetDirPath();
                // An empty path or a missing directory is a failed check, not an error, so
                // WorkStatus still becomes true; an empty path shows as an empty pair of brackets
                // in the message.
                if (string.IsNullOrEmpty(sPath) || !SystemInfoHelper.IsDirectoryExists(sPath, DetectorClass.Local))
                {
                    rs.IsSuccessful = false;
                    rs.Message.Add(string.Format("目录[{0}]不存在。", sPath));
                }
                else
                {
                    rs.IsSuccessful = SystemInfoHelper.CheckDirectoryPermision(sAccount, AccessPrivileges.FullControl, sPath, DetectorClass.Local);
                    rs.Message.Add(string.Format(rs.IsSuccessful ? "[NETWORK SERVICE]用户对目录[{0}]有完全控制权限。" : "[NETWORK SERVICE]用户对目录[{0}]无完全控制权限。", sPath));
                }
                rs.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error(GetType().Name + "->Check", ex);
                // Messages added before the exception are dropped so that the error text alone
                // describes the failure; ErrorMessage holds the whole exception, stack trace
                // included.
                rs.Message.Clear();
                rs.IsSuccessful = false;
                rs.WorkStatus = false;
                rs.ErrorMessage = "检查目录权限发生错误:" + ex;
            }
            return rs;
        }

        public override WorkResult Repair(List<EnvDetectorClass> deteClass)
        {
            WorkResult rs = new WorkResult();
            try
            {
                string sPath = GetDirPath();
                // An empty path short-circuits to false without touching permissions. A missing
                // directory is not tested here; SetDirectoryPermision logs the resulting exception
                // and returns false instead.
                rs.IsSuccessful = !string.IsNullOrEmpty(sPath) && SystemInfoHelper.SetDirectoryPermision(sAccount, AccessPrivileges.FullControl, sPath, DetectorClass.Local);
                rs.Message.Add(string.Format(rs.IsSuccessful ? "已成功设置[NETWORK SERVICE]用户对目录[{0}]的完全控制权限。" : "设置[NETWORK SERVICE]用户对目录[{0}]的权限失败。", sPath));
                rs.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error(GetType().Name + "->Repair:", ex);
                rs.Message.Clear();
                rs.IsSuccessful = false;
                rs.WorkStatus = false;
                rs.ErrorMessage = "修复目录权限发生错误:" + ex;
            }
            return rs;
        }
    }
}
