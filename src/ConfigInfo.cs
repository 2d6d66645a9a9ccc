/*
 * Process-wide settings held in static fields. These cover connection targets and credentials for
 * each checked machine role, the database connection string, and details read from the license or
 * the registry. Several getters load their field on first read and fall back to fixed sample
 * values when the load throws, while ProductNo queries again on every read.
 * ConvertNetConnectString must run before CurrUser and ConnectString reflect the current account,
 * because it sets both. GetOptionConfig packs the per-role properties into an OptionConfig for
 * callers such as the remote command runner.
 */
using System;
using Microsoft.Win32;

namespace K3CloudAssistant.Common
{
    public static class ConfigInfo
    {
        #region 配置信息

        private static bool m_canConnectToDataBase = true;
        private static string m_catlog = "";
        private static string m_connDBCatalogString = "";
        private static string m_connString = "";
        private static string m_fragDBs = "";
        private static bool m_isLocalHost = true;
        private static string m_machineName = "";
        private static string m_password = "";
        private static string m_userName = "";

        #region KDCheck

        /// <summary>
        /// An empty cached name means it has not been loaded, so each read retries until a
        /// non-empty value is stored. A null stored while IsDemo is false is returned as null and
        /// is never reloaded.
        /// </summary>
        public static string CustomerName
        {
            get
            {
                if (m_sCustomerName == "")
                {
                    GetCustomerName();
                }
                return m_sCustomerName;
            }
        }
        /// <summary>
        /// 机器码
        /// </summary>
        public static string MacAddress
        {
            get
            {
                // The value is cached after the first non-empty result, and an empty result makes
                // the next read call CommonHelper.GetMacAddress again.
                if (m_macAddress == "")
                {
                    m_macAddress = CommonHelper.GetMacAddress();
                }
                return m_macAddress;
            }
        }

        private static string m_macAddress = "";

        /// <summary>
        /// 获取客户名称
        /// </summary>
        private static void GetCustomerName()
        {
            try
            {
                CLinkHelper LinkHelper = new CLinkHelper();
                string s = LinkHelper.GetLicenseInfo();
                
                if (!String.IsNullOrEmpty(s))
                {
                    // The name sits between the markers: for "A~$^Name~|^rest", tmpString is
                    // "A~$^Name" and the result is "Name". A string without "~|^" gives -1 here
                    // and Substring throws.
                    int idx = s.IndexOf("~|^");
                    string tmpString = s.Substring(0, idx);

                    // If "~$^" is absent, kidx is -1, so the result starts at index 2 of
                    // tmpString.
                    int kidx = tmpString.IndexOf("~$^");
                    s = tmpString.Substring(kidx + 3);
                }

                m_sCustomerName = s;

                // IsDemo defaults to true, so the parsed name is replaced by the fixed demo name
                // unless a caller has cleared that flag.
                if (IsDemo)
                {
                    m_sCustomerName = "金蝶软件";
                }

            }

            catch (Exception)
            {
                // Any failure, including the missing "~|^" marker, stores the fixed name. The
                // getter then stops retrying.
                m_sCustomerName = "金蝶软件";
            }


        }

        public static string K3Version
        {
            get
            {
                if (m_sK3Version == "")
                {
                    GetK3Version();
                }
                return m_sK3Version;
            }
        }

        private static void GetK3Version()
        {
            try
            {
                string x64 = @"SOFTWARE\Wow6432Node\KINGDEE\KDPRODUCT";//对应的注册表位置

                string x32 = @"SOFTWARE\KINGDEE\KDPRODUCT";//对应的注册表位置

                // The bitness check is passed DetectorClass.Client, but the value is read from the
                // local LocalMachine hive. A 64-bit result selects the Wow6432Node path, where
                // 32-bit software registers on 64-bit Windows.
                if (RegistryHelper.Is64BitSystem(DetectorClass.Client))
                {
                    m_sK3Version = RegistryHelper.GetLocalRegistryValue(Microsoft.Win32.Registry.LocalMachine, x64, "Version").ToString();
                }
                else
                {
                    m_sK3Version = RegistryHelper.GetLocalRegistryValue(Microsoft.Win32.Registry.LocalMachine, x32, "Version").ToString();
                }
            }
            catch (Exception)
            {
                // If the lookup throws, including through ToString on a null value, a fixed
                // version string is cached and never reloaded.
                m_sK3Version = " V14.2.0";
            }
        }

        public static string ProductNo
        {
            get
            {
                // Not cached: every read creates a CLinkHelper and queries the product number
                // again.
                GetProductNo();
                return m_sProductNo;
            }
        }
        /// <summary>
        /// 获取产品序列号
        /// </summary>
        private static void GetProductNo()
        {
            try
            {

                CLinkHelper LinkHelper = new CLinkHelper();
                m_sProductNo = LinkHelper.GetProductNo();

                if (IsDemo)
                {
                    // Two different fallbacks apply. Demo mode returns this fixed number, while an
                    // exception returns CheckConst.DEMOPRODUCT.
                    m_sProductNo = "12345678";//演示环境
                }
            }
            catch (Exception)
            {
                m_sProductNo = CheckConst.DEMOPRODUCT;

            }

        }
        public static string CurrUser
        {
            get
            {
                // This only changes when ConvertNetConnectString calls GetUserName. Until then it
                // returns the "administrator" default.
                return m_sCurrUser;
            }
        }

        public static string AcctName
        {
            get
            {
                // The setter can override the loaded name, and setting it to an empty string
                // forces a reload on the next read.
                if (m_sAcctName == "")
                {
                    GetAcctName();
                }
                return m_sAcctName;
            }
            set { m_sAcctName = value; }
        }

        private static void GetAcctName()
        {
            try
            {
                CLinkHelper LinkHelper = new CLinkHelper();
                m_sAcctName = LinkHelper.AcctName();
            }
            catch (Exception)
            {
                m_sAcctName = "示例制造";
            }
        }

        /// <summary>
        /// 监视设备频率
        /// </summary>
        public static int MonitorFrequence
        {
            get
            {
                // Holds -1 until a caller sets a frequency.
                return m_iMonitorFrequence;
            }
            set
            {
                m_iMonitorFrequence = value;
            }
        }

        public static OptionConfig GetOptionConfig(DetectorClass deteclass)
        {
            OptionConfig config = new OptionConfig();
            // The local target uses the shared MachineName and carries no credentials, so UserName
            // and Password stay null.
            if (deteclass == DetectorClass.Local)
            {
                config.IsLocalHost = true;
                config.MachineName = ConfigInfo.MachineName;
                return config;
            }

            if (deteclass == DetectorClass.Client)
            {
                config.IsLocalHost = ConfigInfo.Client_IsLocalHost;
                config.MachineName = ConfigInfo.Client_MachineName;
                config.UserName = ConfigInfo.Client_UserName;
                config.Password = ConfigInfo.Client_Pwd;
                return config;
            }

            if (deteclass == DetectorClass.App)
            {
                config.IsLocalHost = ConfigInfo.App_IsLocalHost;
                config.MachineName = ConfigInfo.App_MachineName;
                config.UserName = ConfigInfo.App_UserName;
                config.Password = ConfigInfo.App_Pwd;
                return config;
            }

            if (deteclass == DetectorClass.WebServer)
            {
                config.IsLocalHost = ConfigInfo.WebServer_IsLocalHost;
                config.MachineName = ConfigInfo.WebServer_MachineName;
                config.UserName = ConfigInfo.WebServer_UserName;
                config.Password = ConfigInfo.WebServer_Pwd;
                return config;
            }

            if (deteclass == DetectorClass.Manage)
            {
                config.IsLocalHost = ConfigInfo.Manage_IsLocalHost;
                config.MachineName = ConfigInfo.Manage_MachineName;
                config.UserName = ConfigInfo.Manage_UserName;
                config.Password = ConfigInfo.Manage_Pwd;
                return config;
            }

            if (deteclass == DetectorClass.DataServer)
            {
                config.IsLocalHost = ConfigInfo.DataServer_IsLocalHost;
                config.MachineName = ConfigInfo.DataServer_MachineName;
                config.UserName = ConfigInfo.DataServer_UserName;
                // The DataServer branch falls through to the common return. Any other enum value
                // gets an OptionConfig with IsLocalHost true and null fields.
                config.Password = ConfigInfo.DataServer_Pwd;
            }

            return config;
        }

        #endregion

        #region 客户端检查

        public static bool Client_IsLocalHost { get; set; }
        public static string Client_MachineName { get; set; }

        public static string[] Client_MachineName_Histroy
        {
            get { return m_clientMachineNameHistroy; }
            set { m_clientMachineNameHistroy = value; }
        }

        public static string Client_Pwd { get; set; }
        public static string Client_UserName { get; set; }

        #endregion

        #region 应用服务器检查

        public static bool App_IsLocalHost { get; set; }
        public static string App_MachineName { get; set; }

        public static string[] App_MachineName_Histroy
        {
            get { return m_appMachineNameHistroy; }
            set { m_appMachineNameHistroy = value; }
        }

        public static string App_Pwd { get; set; }
        public static string App_UserName { get; set; }

        #endregion

        #region WEB检查

        public static bool WebServer_IsLocalHost { get; set; }
        public static string WebServer_MachineName { get; set; }

        public static string[] WebServer_MachineName_Histroy
        {
            get { return m_webserverMachineNameHistroy; }
            set { m_webserverMachineNameHistroy = value; }
        }

        public static string WebServer_Pwd { get; set; }
        public static string WebServer_UserName { get; set; }

        #endregion

        #region 主控式服务器检查

        public static bool CanConnectToDataBase
        {
            get { return m_canConnectToDataBase; }
            set { m_canConnectToDataBase = value; }
        }

        public static string CataLog
        {
            get { return m_catlog; }
            set { m_catlog = value; }
        }

        /// <summary>
        /// 转换连接字符
        /// </summary>
        /// <param name="sConnectString"></param>
        /// <returns></returns>
        public static string ConvertNetConnectString(string sConnectString)
        {
            // This must come first because it sets CurrUser from the raw string. It throws if no
            // ';' follows "UserName=".
            GetUserName(sConnectString);

            // 15 is the length of "ConnectString={", so this keeps the text after the brace; the
            // next step cuts at the first '}'. A missing '}' makes Substring throw to the caller.
            int idx = sConnectString.IndexOf("ConnectString={");
            sConnectString = sConnectString.Substring(idx + 15, sConnectString.Length - idx - 15);
            sConnectString = sConnectString.Substring(0, sConnectString.IndexOf("}"));
            // These replacements rename OLE DB keys to SQL client keys: "Data Source=srv;Initial
            // Catalog=AIS01" becomes "Server=srv;DataBase=AIS01".
            sConnectString = sConnectString.Replace("Persist Security Info=True;Provider=SQLOLEDB.1", "Pooling=true;");
            sConnectString = sConnectString.Replace("Data Source=", "Server=");
            sConnectString = sConnectString.Replace("Initial Catalog=", "DataBase=");

            sConnectString = sConnectString.Replace("Language=", "Language=zh-");

            sConnectString = sConnectString.Replace("Language=", "Language=en-");
            
            string s=sConnectString;
            // Two results come out of this method. The stored ConnectString is repointed to master
            // below, while the returned string keeps the account database.
            m_connString = sConnectString;

            int idx2 = s.IndexOf("DataBase=");
            // 9 is the length of "DataBase=". s1 is the database name up to the next ';' or the
            // end of the string.
            string s1 = s.Substring(idx2 + 9, s.Length - idx2 - 9);

            if (s1.IndexOf(";") >= 0)
            {
                s1 = s1.Substring(0, s1.IndexOf(";"));
            }

            // For "Server=srv;DataBase=AIS01;", the stored string becomes
            // "Server=srv;DataBase=master;" and the caller still receives "DataBase=AIS01".
            m_connString = m_connString.Replace("DataBase=" + s1, "DataBase=master");
            return sConnectString;
            
        }

        private static void GetUserName(string sConnectString)
        {
            string s = sConnectString;
            int idx = s.IndexOf("UserName=");
            // 9 skips "UserName=". For "UserName=sa;Pwd=x" the user becomes "sa".
            s = s.Substring(idx + 9, s.Length - idx - 9); 
            s = s.Substring(0, s.IndexOf(";"));

            m_sCurrUser = s;
        }

        public static string ConnDBCatalogString
        {
            get { return m_connDBCatalogString; }
            set { m_connDBCatalogString = value; }
        }

        public static string ConnectString
        {
            get { return m_connString; }
            set { m_connString = value; }
        }

        private static string m_currentLanguage;

        /// <summary>
        /// 当前帐套语言编号
        /// </summary>
        public static string CurrentLanguage
        {
            get { return m_currentLanguage; ; }
            set { m_currentLanguage = value; }
        }

        /// <summary>
        /// 当前帐套
        /// </summary>
        public static string CurrentDb
        {
            get { return m_CurDb; }
            set { m_CurDb = value; }
        }

        #region 数据服务器部分

        public static bool DataServer_IsLocalHost { get; set; }
        public static string DataServer_MachineName { get; set; }

        public static string[] DataServer_MachineName_Histroy
        {
            get { return m_dataserverMachineNameHistroy; }
            set { m_dataserverMachineNameHistroy = value; }
        }

        public static string DataServer_Pwd { get; set; }
        public static string DataServer_UserName { get; set; }

        #endregion

        public static string FragDataBases
        {
            get { return m_fragDBs; }
            set { m_fragDBs = value; }
        }

        public static bool IsLocalHost
        {
            get { return m_isLocalHost; }
            set { m_isLocalHost = value; }
        }

        public static string MachineName
        {
            get { return m_machineName; }
            set { m_machineName = value; }
        }

        public static bool Manage_IsLocalHost { get; set; }
        public static string Manage_MachineName { get; set; }

        public static string[] Manage_MachineName_Histroy
        {
            get { return m_manageMachineNameHistroy; }
            set { m_manageMachineNameHistroy = value; }
        }

        public static string Manage_Pwd { get; set; }
        public static string Manage_UserName { get; set; }

        public static string Password
        {
            get { return m_password; }
            set { m_password = value; }
        }

        public static string UserName
        {
            get { return m_userName; }
            set { m_userName = value; }
        }

        #endregion

        /// <summary>
        /// Each history starts with one empty entry rather than an empty array, so readers always
        /// get at least one element.
        /// </summary>
        private static string[] m_clientMachineNameHistroy = new string[] { "" };
        private static string[] m_appMachineNameHistroy = new string[] { "" };
        private static string[] m_webserverMachineNameHistroy = new string[] { "" };
        private static string[] m_dataserverMachineNameHistroy = new string[] { "" };
        private static string[] m_manageMachineNameHistroy = new string[] { "" };
        #endregion

        #region k3cloudAssist
        /// <summary>
        /// 查询用的当前数据库。此数据库只提供查询功能，而不提供分页什么的功能。所以和连接关连起来。
        /// </summary>
        private static string m_CurDb = "";
        #endregion
        public static string sCustomerName = "";
        public static bool IsTrialEnd = false;
        /// <summary>
        /// Defaults to true, which makes GetCustomerName and GetProductNo substitute their demo
        /// values.
        /// </summary>
        public static bool IsDemo = true;

        #region K3健康评估使用的信息

        private static string m_sCustomerName = "";
        private static string m_sK3Version = "";
        private static string m_sProductNo = "";
        private static string m_sCurrUser = "administrator";
        private static string m_sAcctName = "";
        private static int m_iMonitorFrequence = -1;
        public static string PropString = "";

        #endregion
    }
}
