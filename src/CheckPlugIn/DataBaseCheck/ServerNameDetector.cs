/*
 * Compares SERVERPROPERTY('servername') with @@servername on the configured database and, on
 * request, re-registers the server name so the two agree. Check runs a query whose result is
 * non-null only when the two values are equal, and sets Auto repair when they differ. Repair runs
 * a guarded T-SQL batch through SqlHelper.ExecuteNonQuery. It has no exception handling of its
 * own, so a SQL error propagates to its caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace K3CloudAssistant.Common.CheckPlugIn.DataBaseCheck
{
    /// <summary>
    /// 数据库服务器的计算机名与其当前实例名是否一致
    /// 更正机器名使两者一致
    /// </summary>
    class ServerNameDetector : AbstractDetector
    {
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult result = new WorkResult();
            if (deteClass.Count > 0)
            {
                ///数据库服务器计算机
                DetectorClass dbClass = deteClass[0];
                ///用户选择的是否本机
                bool isLocal = ConfigInfo.GetOptionConfig(dbClass).IsLocalHost;
            }

            try
            {
                // Unlike the other outcomes, a failed connection here sets WorkStatus false.
                if (!ConfigInfo.CanConnectToDataBase)
                {
                    result.IsSuccessful = false;
                    result.Message.Add("数据库服务器未安装任何数据库或链接数据失败。");
                    m_repairMode = enu_RepairMode.Manual;
                    result.WorkStatus = false;
                    return result;
                }

                //去掉SERVERPROPERTY('SERVERNAME')与@@SERVERNAME不一致为true或null的情况
                string strSql =
                    @"select 1 from sys.servers where serverproperty('servername')=@@servername";

                // ExecuteScalar yields null when the where clause filters out the single row,
                // which is how a mismatch is detected.
                if (SqlHelper.ExecuteScalar(ConfigInfo.ConnectString, CommandType.Text, strSql) != null)
                {
                    result.Message.Add("SQL Server的计算机名与SQL Server的当前实例名一致");
                    result.IsSuccessful = true;
                    m_repairMode = enu_RepairMode.None;
                }
                else
                {
                    result.Message.Add("SQL Server的计算机名与SQL Server的当前实例名不一致");
                    m_repairMode = enu_RepairMode.Auto;
                    result.IsSuccessful = false;
                }

                result.WorkStatus = true;
            }
            catch (Exception ex)
            {
                result.Message.Clear();
                result.Message.Add("SQL Server的计算机名与SQL Server的当前实例名是否一致检测失败。");
                m_repairMode = enu_RepairMode.Manual;
                result.IsSuccessful = false;
                result.ErrorMessage = ex.Message;
                result.WorkStatus = false;
            }

            return result;
        }

        public override WorkResult Repair(string sName)
        {
            WorkResult result = new WorkResult();

            if (ConfigInfo.CanConnectToDataBase)
            {
                // Drops the name held in @@servername and adds the SERVERPROPERTY name. The if
                // makes the batch a no-op when the two already match. @@servername shows the new
                // name only after the SQL Server service restarts.
                string strSql =
@"use master
                        if serverproperty('servername')<>@@servername
                        begin
	                        declare @server SYSNAME
	                        SET @server=@@servername
	                        EXEC sp_dropserver @server
	                        SET @server=cast(serverproperty('servername') AS SYSNAME)
	                        EXEC sp_addserver @server
                        END";
                SqlHelper.ExecuteNonQuery(ConfigInfo.ConnectString, CommandType.Text, strSql);
                // Success is reported once the batch executes. The names are not compared again
                // afterwards.
                result.IsSuccessful = true;
                result.WorkStatus = true;
                result.Message.Add("已修复SQL Server的计算机名与SQL Server的当前实例名保持一致。");
                return result;
            }
            else
            {
                result.IsSuccessful = false;
                result.WorkStatus = false;
                result.Message.Add("数据库服务器未安装任何数据库或链接数据失败。");
                return result;
            }

            
        }
    }
}
