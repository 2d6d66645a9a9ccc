/*
 * Wraps a late-bound COM object created from the ProgID K3ToolsLink.CLink and calls its members by
 * name through reflection. CheckMts logs in through that object and, on success, stores the
 * returned connection properties and database name in ConfigInfo. The profile, license, product
 * and account-name wrappers turn any exception into a fixed fallback string. GetAccountList copies
 * an ADODB recordset into a DataTable. The COM object lives as long as the instance and is
 * released by Dispose through ComDllBase, so each instance should be disposed after use.
 */
using System;
using System.Data.OleDb;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Data;
using System.ServiceProcess;
using Madaa.Lib.Win.Services;
using ADODB;

namespace K3CloudAssistant.Common
{
    /// <summary>
    ///K3工具连接对象(K3ToolsLink.CLink)
    /// </summary>
    public class CLinkHelper : ComDllBase
    {
        /// <summary>
        /// Set after the first Dispose, so later calls return at once.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Type resolved from the registered ProgID; every InvokeMember call goes through it
        /// against target.
        /// </summary>
        private Type typeFromProgID;
        private object target;

        /// <summary>
        /// 构造方法
        /// </summary>
        public CLinkHelper()
        {
            // GetTypeFromProgID returns null when the ProgID is not registered, and CreateInstance
            // then throws. Construction therefore fails outright instead of producing an unusable
            // object.
            typeFromProgID = Type.GetTypeFromProgID("K3ToolsLink.CLink");
            target = Activator.CreateInstance(typeFromProgID);
        }

        /// <summary>
        /// 账套使用验证
        /// </summary>
        public bool CheckMts()
        {
            //Demo版，不验证
            if (ConfigInfo.IsDemo)
            {
                // Demo mode fills ConfigInfo with fixed local connection strings, marks the
                // database as reachable and sets the current database. It still returns false, the
                // same value as a failed login.
                ConfigInfo.ConnDBCatalogString = "Pooling=true;User ID=sa;Password=<password>;Server=127.0.0.1;DataBase=LH13";
                ConfigInfo.ConnectString = "Pooling=true;User ID=sa;Password=<password>;Server=127.0.0.1;DataBase=master";
                ConfigInfo.CanConnectToDataBase = true;
                ConfigInfo.CurrentDb = "LH13";
                return false;
            }


            try
            {

                Object[] pParams = { "super" };
                // Calls LoginK3 with the single argument "super". A nonzero integer result counts
                // as success; zero returns false and leaves ConfigInfo untouched.
                if ((int)typeFromProgID.InvokeMember("LoginK3"
                    , System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod
                    , null, target, pParams) != 0)
                {
                    Object[] pParams2 = new Object[] { };
                    // PropsString is invoked as a method with no arguments. Its text is converted
                    // into a .NET connection string, and SqlHelper.CurrentDb takes the database
                    // name from that string, so these three assignments must stay in this order.
                    ConfigInfo.PropString = (String)typeFromProgID.InvokeMember("PropsString"
                        , System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod
                        , null, target, pParams2);

                    ConfigInfo.ConnDBCatalogString = ConfigInfo.ConvertNetConnectString(ConfigInfo.PropString);
                    ConfigInfo.CurrentDb = SqlHelper.CurrentDb(ConfigInfo.ConnDBCatalogString);
                    return true;
                }
            }
            catch (Exception)
            {
                // Any failure in the COM calls, including a failed cast of the result, shows this
                // message and falls through to return false.
                MessageBox.Show("调用K/3 WISE登录界面出错，请重新安装，或者请手工注册VB目录下的K3ToolsLink组件！");
            }
            return false;
        }

        /// <summary>
        /// 调用GetProfile
        /// </summary>
        /// <param name="sKey">key值</param>
        /// <returns>key值</returns>
        public string GetProfile(string sKey)
        {
            try
            {
                Object[] pParams = { sKey };
                // The COM result is cast to string. Any exception, including a failed cast, yields
                // an empty string, so an error looks the same as an empty value.
                return (String)typeFromProgID.InvokeMember("GetProfile"
                    , System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod
                    , null, target, pParams);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 调用SetProfile
        /// </summary>
        /// <param name="sKey">key值</param>
        /// <param name="sValue">value值</param>
        /// <param name="sCategory">Category</param>
        /// <returns>key值</returns>
        public string SetProfile(string sKey, string sValue, string sCategory)
        {
            try
            {
                Object[] pParams = { sKey, sValue, sCategory };
                // Same pattern with three arguments in key, value, category order. The returned
                // text comes straight from the COM object and is empty on failure.
                return (String)typeFromProgID.InvokeMember("SetProfile"
                    , System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod
                    , null, target, pParams);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 调用GetLicenseInfo
        /// </summary>
        /// <returns>结果</returns>
        public string GetLicenseInfo()
        {
            try
            {
                Object[] pParams = { };
                return (String)typeFromProgID.InvokeMember("GetLicenseInfo"
                    , System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod
                    , null, target, pParams);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 调用GetProductNo
        /// </summary>
        /// <returns>结果</returns>
        public string GetProductNo()
        {
            try
            {
                Object[] pParams = { };
                return (String)typeFromProgID.InvokeMember("GetProductNo"
                    , System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod
                    , null, target, pParams);
            }
            catch (Exception)
            {
                // Unlike the other wrappers, a failure returns this fixed digit string instead of
                // an empty one.
                return "1234567890";
            }
        }

        /// <summary>
        /// 调用AcctName
        /// </summary>
        /// <returns>结果</returns>
        public string AcctName()
        {
            try
            {
                Object[] pParams = { };
                return (String)typeFromProgID.InvokeMember("AcctName"
                    , System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod
                    , null, target, pParams);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 获取账套列表
        /// </summary>
        /// <returns>账套列表</returns>
        public DataTable GetAccountList()
        {
            try
            {
                Object[] pParams = { };
                Recordset cacctList = (Recordset)typeFromProgID.InvokeMember("GetAccountList"
                    , System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod
                    , null, target, pParams);
                DataTable dt = new DataTable();

                // A missing or empty recordset gives a DataTable with no columns. ADO reports -1
                // for RecordCount when the count is unknown, and that also takes this path.
                if (cacctList == null || cacctList.RecordCount <= 0)
                {
                    return dt;
                }
                using (OleDbDataAdapter xda = new OleDbDataAdapter())
                {
                    // This Fill overload copies the recordset's columns and rows into dt. The COM
                    // reference is released right after the copy.
                    xda.Fill(dt, cacctList);
                    Marshal.ReleaseComObject(cacctList);
                }
                return dt;
            }
            catch (Exception ex)
            {
                // Errors here are passed on to the caller, unlike in the string wrappers.
                throw ex;
            }
        }
               

        /// <summary>
        /// 释放资源(调用ComDllBase方法)
        /// </summary>
        /// <param name="disposing">释放标志</param>
        protected override void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            // Only an explicit Dispose releases the COM object. The flag is set either way, so a
            // second call does nothing.
            if (disposing)
            {
                ReleaseComObject(target); // 重要关键步骤，防止出现进程死
            }
            disposed = true;
        }
    }
}
