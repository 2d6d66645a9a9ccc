/*
 * Process-wide static settings for the assistant: setup type, OS version and bitness, paths,
 * credentials, server address, version, run flags and lists of check results. LoadLogConfig fills
 * the settings from a LogJsonModel, decrypting each string with EncryptHelper.Decrypt and copying
 * the int and bool fields directly. LogJsonModel.LoadFrConfigVar does the reverse with EEncrypt,
 * so the two methods must cover the same fields to round-trip. m_AssistType, both machine names,
 * the result lists, m_isLocal and m_RepairNeedRestart are outside that round trip.
 */
using System.Collections.Generic;

namespace K3CloudAssistant.Common
{
    public static class ConfigVar
    {
        #region 安装配置变量

        public static string m_K3SetupType = "";
        public static string m_WindowsVersion = "";
        public static string m_WindowsBit = "";
        public static int m_SetUpNode = 0;
        public static string m_DvdPath = "";
        /// <summary>
        /// Root that AbstractResDetector.Setup and VBAResDetector.SpecialInstall join with the
        /// language folder and each detector's sFilePath.
        /// </summary>
        public static string m_ResPath = "";
        public static string m_IssPath = "";
        public static string m_K3SteupPath = "";
        public static string m_UserName = "";
        public static string m_Password = "";
        public static string m_AppServerIp = "";
        public static string m_K3Version = "";

        #endregion

        //运行参数
        public static string m_AssistType;
        public static string m_DBMachineName;
        public static string m_WebMachineName;
        public static List<EnuCheckResult> m_RescheckResultList = new List<EnuCheckResult>();
        public static List<EnuCheckResult> m_EnvcheckResultList = new List<EnuCheckResult>();

        //都需要将授权文件复制到临时目录
        public static bool m_NeedReg = false;

        public static string m_OnlineDownPath = "";

        public static bool m_isStart = true;

        //安装器是否在本机
        public static bool m_isLocal = true;

        public static bool m_RepairNeedRestart = false;

        /// <summary>
        /// Overwrites every round-tripped setting. m_SetUpNode, m_NeedReg and m_isStart are copied
        /// as they are, not decrypted.
        /// </summary>
        public static void LoadLogConfig(LogJsonModel ljm)
        {
            m_K3SetupType = EncryptHelper.Decrypt(ljm.FK3SetupType);
            m_WindowsVersion = EncryptHelper.Decrypt(ljm.FWindowsVersion);
            m_WindowsBit = EncryptHelper.Decrypt(ljm.FWindowsBit);
            m_SetUpNode = ljm.FSetUpNode;
            m_DvdPath = EncryptHelper.Decrypt(ljm.FDvdPath);
            m_ResPath = EncryptHelper.Decrypt(ljm.FResPath);
            m_IssPath = EncryptHelper.Decrypt(ljm.FIssPath);
            m_K3SteupPath = EncryptHelper.Decrypt(ljm.FK3SteupPath);

            m_UserName = EncryptHelper.Decrypt(ljm.FUserName);
            m_Password = EncryptHelper.Decrypt(ljm.FPassword);
            m_AppServerIp = EncryptHelper.Decrypt(ljm.FAppServerIp);
            m_NeedReg = ljm.FNeedReg;

            m_K3Version = EncryptHelper.Decrypt(ljm.FK3Version);

            m_OnlineDownPath = EncryptHelper.Decrypt(ljm.FOnlineDownPath);

            m_isStart = ljm.FIsStart;
        }
    }
}
