/*
 * Thin ADO.NET wrappers for SQL Server. Every method opens its own connection, from the string it
 * is given or from ConfigInfo.ConnectString in the xp_cmdshell helpers, and closes it before
 * returning. The exception is ExecuteReader, which hands the connection to the returned reader.
 * GetHostByDataServer builds on EnableCmdShell, and GetSqlServerVersion builds on ExecuteScalar.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// SQL Server数据库访问帮助类
    /// </summary>
    public static class SqlHelper
    {
        /// <summary>
        /// The command is bound to the caller's connection but not opened here; a SqlParameter can
        /// belong to only one command, so the same parameter objects cannot be passed to a second
        /// call.
        /// </summary>
        private static SqlCommand CreateCommand(SqlConnection conn, CommandType commandType, string commandText, SqlParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand(commandText, conn);
            cmd.CommandType = commandType;
            if (commandParameters != null)
            {
                cmd.Parameters.AddRange(commandParameters);
            }
            return cmd;
        }

        /// <summary>
        /// 执行SQL，返回结果集
        /// </summary>
        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            // Fill opens and closes the connection itself, so no Open call is needed; each result
            // set the command returns becomes one table of the DataSet.
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlDataAdapter da = new SqlDataAdapter(CreateCommand(conn, commandType, commandText, commandParameters)))
            {
                DataSet ds = new DataSet();
                da.Fill(ds);
                return ds;
            }
        }

        /// <summary>
        /// 执行SQL，返回影响行数
        /// </summary>
        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                return CreateCommand(conn, commandType, commandText, commandParameters).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 执行SQL，返回DataReader（关闭DataReader时同时关闭连接）
        /// </summary>
        public static SqlDataReader ExecuteReader(string connectionString, CommandType commandType, string commandText)
        {
            // There is no using block because CommandBehavior.CloseConnection makes closing the
            // reader close the connection, so the caller must dispose the reader; if Open or
            // ExecuteReader throws, the catch closes the connection before rethrowing.
            SqlConnection conn = new SqlConnection(connectionString);
            try
            {
                conn.Open();
                return CreateCommand(conn, commandType, commandText, null).ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                conn.Close();
                throw;
            }
        }

        /// <summary>
        /// 执行SQL，返回第一行第一列
        /// </summary>
        public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                // ExecuteScalar gives null when no row comes back and DBNull when the first cell
                // is NULL.
                return CreateCommand(conn, commandType, commandText, null).ExecuteScalar();
            }
        }

        /// <summary>
        /// 连接字符串指定的数据库
        /// </summary>
        public static string CurrentDb(string connectionString)
        {
            // Reads the Database or Initial Catalog keyword, and gives an empty string when the
            // connection string names neither.
            return new SqlConnectionStringBuilder(connectionString).InitialCatalog;
        }

        /// <summary>
        /// SQL Server版本（以发布年份开头，如"2008 R2"）
        /// </summary>
        public static string GetSqlServerVersion(string connectionString)
        {
            // ProductVersion looks like 13.0.5026.0, and the digits before the first dot, 13, give
            // 2016; a result without a dot, or a null result, throws.
            string sVer = ExecuteScalar(connectionString, CommandType.Text, "select serverproperty(N'ProductVersion')").ToString();
            int lMajor = Convert.ToInt32(sVer.Substring(0, sVer.IndexOf(".")));
            switch (lMajor)
            {
                case 9: return "2005";
                // Major version 10 covers two releases: 10.50.x is 2008 R2 and any other 10.x is
                // 2008.
                case 10: return sVer.StartsWith("10.50") ? "2008 R2" : "2008";
                case 11: return "2012";
                case 12: return "2014";
                case 13: return "2016";
                case 14: return "2017";
                case 15: return "2019";
                // Anything below 9 counts as 2000, and anything above 15, such as 16, counts as
                // 2022.
                default: return lMajor < 9 ? "2000" : "2022";
            }
        }

        /// <summary>
        /// 开启数据库服务器的xp_cmdshell
        /// </summary>
        public static void EnableCmdShell()
        {
            // xp_cmdshell is an advanced option, so show advanced options is switched on and
            // applied with reconfigure before xp_cmdshell can be set.
            string sql = @"exec sp_configure 'show advanced options', 1
                            reconfigure
                            exec sp_configure N'xp_cmdshell', 1
                            reconfigure";
            ExecuteNonQuery(ConfigInfo.ConnectString, CommandType.Text, sql);
        }

        /// <summary>
        /// 通过数据库服务器的xp_cmdshell读取其Hosts文件的各行
        /// </summary>
        /// <param name="hostsFilePath">数据库服务器上的Hosts文件路径</param>
        public static List<string> GetHostByDataServer(string hostsFilePath)
        {
            // This runs on every call, so each read reconfigures the server first.
            EnableCmdShell();
            List<string> lstLines = new List<string>();
            // xp_cmdshell returns one row per output line in a single column, and blank lines come
            // back as NULL and convert to empty strings; the path is quoted so folders with spaces
            // work.
            DataTable dt = ExecuteDataset(ConfigInfo.ConnectString, CommandType.Text, "exec master..xp_cmdshell @cmd",
                new SqlParameter("@cmd", SqlDbType.NVarChar, 4000) { Value = "type \"" + hostsFilePath + "\"" }).Tables[0];
            foreach (DataRow row in dt.Rows)
            {
                lstLines.Add(row[0].ToString());
            }
            return lstLines;
        }
    }
}
