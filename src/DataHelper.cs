/*
 * Reads and writes the executable's appSettings, builds and probes SQL Server connection strings,
 * and fills the static ConfigInfo from settings. Values can pass through a password-based Rijndael
 * encrypt or decrypt on the way in or out. Values written by SetAppSetting with encrypt true are
 * read back by GetAppSetting with decrypt true, because both use the same fixed password, the same
 * salt, the same key-then-IV derivation and Encoding.Default. LoadConfig is the main consumer: for
 * each role it reads a local flag, a machine name, a user name and an encrypted password. The
 * config file is reopened on every read, so a value saved by SetAppSetting is seen by later reads.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Configuration;
using System.Security.Cryptography;
namespace K3CloudAssistant.Common
{
    public class DataHelper
    {
        #region 读取应用程序配置文件

        /// <summary>
        /// Opens the exe configuration file on every call instead of caching it, and returns an
        /// empty string rather than null when the key is absent, so callers see a missing key and
        /// an empty value the same way.
        /// </summary>
        public static string GetAppSetting(string appSettingKey)
        {
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (config.AppSettings.Settings[appSettingKey] != null)
            {
                return config.AppSettings.Settings[appSettingKey].Value;
            }
            return "";
        }

        /// <summary>
        /// Decrypts only non-empty values, so a missing or empty setting comes back as an empty
        /// string instead of failing in Base64 decoding.
        /// </summary>
        public static string GetAppSetting(string appSettingKey, bool decrypt)
        {
            string val = GetAppSetting(appSettingKey);
            if (decrypt)
            {
                if (!string.IsNullOrEmpty(val))
                {
                    val = Decrypt(val, "YOUR_CONFIG_KEY");
                }
            }

            return val;
        }

        #endregion 读取应用程序配置文件

        /// <summary>
        /// Reverses Encrypt(string, string): it Base64-decodes the text, derives the key and IV
        /// from the password with the same salt, decrypts, and turns the bytes back into text.
        /// Input that is not valid Base64 throws FormatException, and a wrong password or altered
        /// data can throw CryptographicException when the stream is closed.
        /// </summary>
        public static string Decrypt(string cipherText, string password)
        {
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            PasswordDeriveBytes pwd = new PasswordDeriveBytes(password, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });

            // The key must be taken before the IV because each GetBytes call continues the derived
            // byte sequence; swapping the two calls would give a different key and IV from the
            // ones Encrypt used.
            byte[] decryptedData = Decrypt(cipherBytes, pwd.GetBytes(32), pwd.GetBytes(16));
            return System.Text.Encoding.Default.GetString(decryptedData);
        }
        /// <summary>
        /// Rijndael.Create defaults to a 128-bit block in CBC mode with PKCS7 padding, so Key must
        /// be 16, 24 or 32 bytes and IV must be 16 bytes.
        /// </summary>
        public static byte[] Decrypt(byte[] cipherData, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();   //加密变换，用来 承接/存储数据.

            Rijndael alg = Rijndael.Create();   //创建 加解密算法

            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms,
                    alg.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(cipherData, 0, cipherData.Length);
            // Closing the CryptoStream processes the final block and strips the padding, and
            // MemoryStream.ToArray still works after the stream is closed with it.
            cs.Close();
            byte[] decryptedData = ms.ToArray();
            return decryptedData;
        }

        #region 加密 解密 (Key 和密码均可自定义)
        /// Encrypt a string using dual encryption method. Return a encrypted cipher Text
        /// 加密
        /// 原图文
        /// 密码
        public static string Encrypt(string clearText, string password)
        {
            // The text is turned into bytes with Encoding.Default, and the key and IV are derived
            // in the same order as in Decrypt. The Base64 result can be stored as a plain config
            // value.
            byte[] clearBytes = System.Text.Encoding.Default.GetBytes(clearText);
            PasswordDeriveBytes pwd = new PasswordDeriveBytes(password, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
            return Convert.ToBase64String(Encrypt(clearBytes, pwd.GetBytes(32), pwd.GetBytes(16)));
        }
        ///
        /// 加密
        ///
        public static byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
        {
            // The output is the input length rounded up to the next 16-byte block, plus a full
            // extra block when the input is already a multiple of 16. For example, 5 bytes give 16
            // and 16 bytes give 32.
            MemoryStream ms = new MemoryStream();   //加密变换，用来 承接/存储数据.
            Rijndael alg = Rijndael.Create();   //创建 加解密算法
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms,
                    alg.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearData, 0, clearData.Length);
            cs.Close();                 //Update the underlying data source or repository
                                        //   with the current state of the buffer, then
                                        //   clear the buffer.
            byte[] encryptedData = ms.ToArray();
            return encryptedData;
        }

        #endregion 加密 解密

        #region 连接数据库
        /// 根据自定义信息获取数据库连接字符串，默认连接
        /// 需要生存的连接内容字典
        public static string GetConnectionString(Dictionary<string, object> dct)
        {
            string strConnection = "";
            if (dct == null || dct.Count == 0)
            {
                return strConnection;
            }
            // Once the dictionary is non-empty, Server must be present, because the indexer throws
            // KeyNotFoundException for a missing key. The same holds for SSPI, and for User and
            // Pwd when SSPI is false. A Server value that is not a string becomes null and is
            // formatted as empty.
            string strServer = dct["Server"] as string;
            bool isSSPI = true;
            // Integrated security is the default: only a boxed bool false switches to user and
            // password login, so the string "false" still means SSPI.
            if (dct["SSPI"] is bool)
            {
                isSSPI = (bool)(dct["SSPI"]);
            }

            // When Catalog is missing, null, empty or not a string, master is written back into
            // the caller's dictionary, so the caller also sees the change after the call.
            if (!dct.ContainsKey("Catalog") || string.IsNullOrEmpty(dct["Catalog"] as string))
            {
                dct["Catalog"] = "master";
            }
            string strCatalog = dct["Catalog"].ToString();

            // Both formats end with a semicolon, which GetConnectStatus needs because it appends
            // its timeout keyword straight onto the string.
            string strFormat = "Data Source={0};Initial Catalog={1};User Id={2};Password={3};";
            string strSSPIFormat = "Data Source={0};Initial Catalog={1};Integrated Security=SSPI;";
            if (isSSPI)
            {
                // Example: Server db1 with no Catalog and SSPI true gives "Data Source=db1;Initial
                // Catalog=master;Integrated Security=SSPI;".
                return string.Format(strSSPIFormat, strServer, strCatalog);
            }
            string strUserName = dct["User"] as string;
            string strPwd = dct["Pwd"] as string;
            return string.Format(strFormat, strServer, strCatalog, strUserName, strPwd);
        }

        /// 获取数据库是否连接成功
        public static bool GetConnectStatus(string strConnection)
        {
            bool isConnect = false;
            SqlConnection conn = null;
            try
            {
                // The timeout keyword is appended directly, so the incoming string must already
                // end with ";" as GetConnectionString's output does. This limits the attempt to 3
                // seconds instead of the default 15.
                conn = new SqlConnection(strConnection + "Connection Timeout=3");
                conn.Open();
                isConnect = (conn.State != System.Data.ConnectionState.Closed);//连接状态判断
            }
            catch (System.Exception)
            {
                // Any exception yields false instead of propagating, including a malformed
                // connection string thrown by the constructor, an unreachable server and a failed
                // login.
                isConnect = false;
            }
            finally
            {
                // Closes only a connection that actually opened, which returns it to the
                // connection pool.
                if (conn != null && conn.State != System.Data.ConnectionState.Closed)
                {
                    conn.Close();
                }
            }
            return isConnect;
        }

        #endregion 连接数据库

        /// <summary>
        /// Fills ConfigInfo from appSettings in a fixed order: the main role, then Client,
        /// DataServer, App, WebServer and Manage, and finally the monitor frequency. The main role
        /// differs from the others. When its flag is not "1", it always parses MachineName, decides
        /// locality with CommonHelper.IsLocalhost, and sets the user and password only in that
        /// branch. The other roles treat an empty machine name as local and set their user and
        /// password after the branch either way.
        /// </summary>
        public static void LoadConfig()
        {
            string IsLocalhost = GetAppSetting("IsLocalhost");

            string machinename = "";
            // Only the exact string "1" counts as local, so "true" or " 1" fall through to the
            // machine-name branch.
            if (!string.IsNullOrEmpty(IsLocalhost) && IsLocalhost == "1")
            {
                ConfigInfo.IsLocalHost = true;
                ConfigInfo.MachineName = Environment.MachineName;
            }
            else
            {
                ConfigInfo.MachineName = CommonHelper.ParseMachineName(GetAppSetting("MachineName"));

                ConfigInfo.UserName = GetAppSetting("User");
                // The password is stored encrypted and decrypted here; a stored value that is not
                // valid Base64 throws out of LoadConfig.
                ConfigInfo.Password = GetAppSetting("Pwd", true);

                ConfigInfo.IsLocalHost = CommonHelper.IsLocalhost(ConfigInfo.MachineName);
            }


            //-------------------------------ClientConfig
            IsLocalhost = GetAppSetting("Client.IsLocalHost");
            if (!string.IsNullOrEmpty(IsLocalhost) && IsLocalhost == "1")
            {
                ConfigInfo.Client_IsLocalHost = true;
                ConfigInfo.Client_MachineName = Environment.MachineName;
            }
            else
            {
                machinename = GetAppSetting("Client.MachineName");
                // An empty Client.MachineName also means local, so only a non-empty name goes
                // through ParseMachineName; the same pattern repeats for each later role.
                ConfigInfo.Client_IsLocalHost = string.IsNullOrEmpty(machinename);
                if (ConfigInfo.Client_IsLocalHost)
                {
                    ConfigInfo.Client_MachineName = Environment.MachineName;
                }
                else
                {
                    ConfigInfo.Client_MachineName = CommonHelper.ParseMachineName(machinename);

                }
            }

            ConfigInfo.Client_UserName = GetAppSetting("Client.UserName");
            ConfigInfo.Client_Pwd = GetAppSetting("Client.Pwd", true);

            //-------------------------------DataSerevrConfig
            IsLocalhost = GetAppSetting("DataServer.IsLocalHost");
            if (!string.IsNullOrEmpty(IsLocalhost) && IsLocalhost == "1")
            {
                ConfigInfo.DataServer_IsLocalHost = true;
                ConfigInfo.DataServer_MachineName = Environment.MachineName;
            }
            else
            {
                machinename = GetAppSetting("DataServer.MachineName");
                ConfigInfo.DataServer_IsLocalHost = string.IsNullOrEmpty(machinename);
                if (ConfigInfo.DataServer_IsLocalHost)
                {
                    ConfigInfo.DataServer_MachineName = Environment.MachineName;
                }
                else
                {
                    ConfigInfo.DataServer_MachineName = CommonHelper.ParseMachineName(machinename);
                }
            }
            ConfigInfo.DataServer_UserName = GetAppSetting("DataServer.UserName");
            ConfigInfo.DataServer_Pwd = GetAppSetting("DataServer.Pwd", true);
            //-------------------------------------AppServerConfig
            IsLocalhost = GetAppSetting("App.IsLocalHost");
            if (!string.IsNullOrEmpty(IsLocalhost) && IsLocalhost == "1")
            {
                ConfigInfo.App_IsLocalHost = true;
                ConfigInfo.App_MachineName = Environment.MachineName;
            }
            else
            {
                machinename = GetAppSetting("App.MachineName");
                ConfigInfo.App_IsLocalHost = string.IsNullOrEmpty(machinename);
                if (ConfigInfo.App_IsLocalHost)
                {
                    ConfigInfo.App_MachineName = Environment.MachineName;
                }
                else
                {
                    ConfigInfo.App_MachineName = CommonHelper.ParseMachineName(machinename);
                }
            }
            ConfigInfo.App_UserName = GetAppSetting("App.UserName");
            ConfigInfo.App_Pwd = GetAppSetting("App.Pwd", true);

            //-------------------------------------WebServerConfig
            IsLocalhost = GetAppSetting("WebServer.IsLocalHost");
            if (!string.IsNullOrEmpty(IsLocalhost) && IsLocalhost == "1")
            {
                ConfigInfo.WebServer_IsLocalHost = true;
                ConfigInfo.WebServer_MachineName = Environment.MachineName;
            }
            else
            {
                machinename = GetAppSetting("WebServer.MachineName");
                ConfigInfo.WebServer_IsLocalHost = string.IsNullOrEmpty(machinename);
                if (ConfigInfo.WebServer_IsLocalHost)
                {
                    ConfigInfo.WebServer_MachineName = Environment.MachineName;
                }
                else
                {
                    ConfigInfo.WebServer_MachineName = CommonHelper.ParseMachineName(machinename);
                }
            }
            ConfigInfo.WebServer_UserName = GetAppSetting("WebServer.UserName");
            ConfigInfo.WebServer_Pwd = GetAppSetting("WebServer.Pwd", true);

            IsLocalhost = GetAppSetting("Manage.IsLocalHost");
            if (!string.IsNullOrEmpty(IsLocalhost) && IsLocalhost == "1")
            {
                ConfigInfo.Manage_IsLocalHost = true;
                ConfigInfo.Manage_MachineName = Environment.MachineName;
            }
            else
            {
                machinename = GetAppSetting("Manage.MachineName");
                ConfigInfo.Manage_IsLocalHost = string.IsNullOrEmpty(machinename);
                if (ConfigInfo.Manage_IsLocalHost)
                {
                    ConfigInfo.Manage_MachineName = Environment.MachineName;
                }
                else
                {
                    ConfigInfo.Manage_MachineName = CommonHelper.ParseMachineName(machinename);
                }
            }
            ConfigInfo.Manage_UserName = GetAppSetting("Manage.UserName");
            ConfigInfo.Manage_Pwd = GetAppSetting("Manage.Pwd", true);


            // BaseReadFrequence must hold an integer string. A missing key comes back as an empty
            // string, and Convert.ToInt32("") throws FormatException (only a null string converts
            // to 0). Every assignment above stays in place when it throws.
            ConfigInfo.MonitorFrequence = Convert.ToInt32(GetAppSetting("BaseReadFrequence"));
        }

        #region 写应用程序配置文件

        /// <summary>
        /// Adds the key when it is absent and otherwise overwrites it. Only modified sections of
        /// the exe's config file are saved, then appSettings is refreshed so
        /// ConfigurationManager.AppSettings reflects the new value. Saving needs write access to
        /// the config file next to the executable.
        /// </summary>
        public static void SetAppSetting(string appSettingKey, string appSettingValue)
        {
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None); //取得配置文件.

            if (config.AppSettings.Settings[appSettingKey] != null)
            {
                config.AppSettings.Settings[appSettingKey].Value = appSettingValue;
            }
            else
            {
                config.AppSettings.Settings.Add(appSettingKey, appSettingValue);
            }

            config.Save(System.Configuration.ConfigurationSaveMode.Modified); //保存配置文件.

            ConfigurationManager.RefreshSection("appSettings");   //重新读取应用程序配置文件.

        }

        /// 根据参数设置，设置各应用程序配置文件，
        public static void SetAppSetting(string appSettingKey, string appSettingValue, bool encrypt)
        {
            // Only non-empty values are encrypted, with the same fixed password that
            // GetAppSetting(key, true) decrypts with. An empty value is stored as empty and reads
            // back as empty.
            string val = appSettingValue;
            if (encrypt)
            {
                if (!string.IsNullOrEmpty(val))
                {
                    //秘钥,固定默认的值
                    val = Encrypt(val, "YOUR_CONFIG_KEY");
                }
            }
            SetAppSetting(appSettingKey, val);
        }
        #endregion 写应用程序配置文件
    }
}
