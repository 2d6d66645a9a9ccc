/*
 * Snapshot of ConfigVar's install settings. LoadFrConfigVar encrypts every string with
 * EncryptHelper.EEncrypt and copies FSetUpNode, FNeedReg and FIsStart as they are;
 * ConfigVar.LoadLogConfig reverses this with Decrypt. The model also carries lists of check
 * results and of repair and install items, which LoadFrConfigVar does not touch. RepairModel and
 * InstallModel have no members, so their list entries carry no data.
 */
using System.Collections.Generic;

namespace K3CloudAssistant.Common
{
    public class LogJsonModel
    {
        #region 设置变量

        public string FK3SetupType;
        public string FWindowsVersion;
        public string FWindowsBit;

        public int FSetUpNode;

        public string FDvdPath;
        public string FResPath;
        public string FIssPath;
        public string FK3SteupPath;

        public string FUserName;
        public string FPassword;
        public string FAppServerIp;

        public bool FNeedReg;

        public string FK3Version;
        public string FOnlineDownPath;
        #endregion

        #region 列表

        /// <summary>
        /// The lists start empty rather than null, so callers can add to them right after
        /// construction.
        /// </summary>
        public List<EnuCheckResult> FcheckResultList = new List<EnuCheckResult>();
        public List<RepairModel> RepairList = new List<RepairModel>();
        public List<InstallModel> InstallList = new List<InstallModel>();
        #endregion

        #region 运行变量

        public bool FIsStart = true;

        #endregion

        public LogJsonModel()
        {
        }

        /// <summary>
        /// Overwrites every setting field from ConfigVar's current values. The fields set here must
        /// match the fields ConfigVar.LoadLogConfig reads back.
        /// </summary>
        public void LoadFrConfigVar()
        {
            FK3SetupType = EncryptHelper.EEncrypt(ConfigVar.m_K3SetupType);
            FWindowsVersion = EncryptHelper.EEncrypt(ConfigVar.m_WindowsVersion);
            FWindowsBit = EncryptHelper.EEncrypt(ConfigVar.m_WindowsBit);
            FSetUpNode = ConfigVar.m_SetUpNode;
            FDvdPath = EncryptHelper.EEncrypt(ConfigVar.m_DvdPath);
            FResPath = EncryptHelper.EEncrypt(ConfigVar.m_ResPath);
            FIssPath = EncryptHelper.EEncrypt(ConfigVar.m_IssPath);
            FK3SteupPath = EncryptHelper.EEncrypt(ConfigVar.m_K3SteupPath);

            FUserName = EncryptHelper.EEncrypt(ConfigVar.m_UserName);
            FPassword = EncryptHelper.EEncrypt(ConfigVar.m_Password);
            FAppServerIp = EncryptHelper.EEncrypt(ConfigVar.m_AppServerIp);

            FNeedReg = ConfigVar.m_NeedReg;

            FK3Version = EncryptHelper.EEncrypt(ConfigVar.m_K3Version);
            FOnlineDownPath = EncryptHelper.EEncrypt(ConfigVar.m_OnlineDownPath);

            FIsStart = ConfigVar.m_isStart;
        }
    }

    /// <summary>
    /// 修复项目
    /// </summary>
    public class RepairModel
    {
        public RepairModel()
        {
        }
    }

    /// <summary>
    /// 安装项目
    /// </summary>
    public class InstallModel
    {
        public InstallModel()
        {
        }
    }
}
