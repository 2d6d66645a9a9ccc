/*
 * Measures index fragmentation per database and rebuilds indexes where it is high. Check takes its
 * database list from the configured catalog string, or from all user databases when that string is
 * empty. It runs DBCC SHOWCONTIG in each database over one shared connection and computes the
 * share of user-table index rows whose scan density is below 80%. Databases whose share exceeds
 * 30% go into m_lstRepair and switch the repair mode to Auto. Repair reads that same list, so it
 * depends on a Check having run on the same instance. It picks a rebuild script by server version
 * and runs it in every listed database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace K3CloudAssistant.Common.CheckPlugIn.DataBaseCheck
{
    /// <summary>
    /// 数据表的碎片是否过多依赖重建索引检测.
    /// fragtabs表自SqlServer2005开始已经抛弃，因此改成动态表，姑且叫做#fraglist
    /// </summary>
    public class FragDetector : AbstractDetector
    {
        /// <summary>
        /// Check fills this with the databases whose low-density share exceeded 30%, and Repair
        /// iterates over it. It stays null until a Check gets past the connection test, and then
        /// Repair's Count access throws and ends in its catch.
        /// </summary>
        private List<string> m_lstRepair; // 修复时需要的列表。

        /// <summary>
        /// 执行检测工作。
        /// </summary>
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult wrkR = new WorkResult();
            try
            {
                if (!(ConfigInfo.CanConnectToDataBase))
                {
                    wrkR.Message.Add("数据表的碎片是否过多依赖重建索引检测失败。");
                    wrkR.Message.Add(ResManager.LoadKDString("数据库连接失败，请检查数据库设置是否正确。", "013003050888", SubSystemType.Tools));
                    m_repairMode = enu_RepairMode.Manual;
                    wrkR.IsSuccessful = false;
                    return wrkR;
                }

                this.m_lstRepair = new List<string>();
                string castSucc = ResManager.LoadKDString("数据库 [{0}] 目前扫描密度低于80%的表占{1}%，建议重建索引。", "013003051680", SubSystemType.Tools);
                string castFailed = ResManager.LoadKDString("数据库 [{0}] 扫描密度低于80%的表没有超过30%，不需要重建索引。", "013003051681", SubSystemType.Tools);

                StringBuilder sbFailedDb = new StringBuilder();
                string catalog = ConfigInfo.CataLog;
                List<string> dbName = null;
                // The catalog setting is split on a comma followed by a space, so "A, B" gives two
                // names while "A,B" stays one name; empty pieces are dropped.
                if (catalog.Length > 0)
                {
                    dbName = new List<string>(catalog.Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries));
                }
                else
                {
                    dbName = new List<string>();
                }
                // With no configured names, every database outside the excluded system and sample
                // list is checked.
                if (dbName.Count == 0)
                {
                    string sql = @"select name
                        from sysdatabases
                        where name not in('master', 'model', 'msdb', 'pubs', 'northwind', 'tempdb')";

                    DataTable dt = SqlHelper.ExecuteDataset(ConfigInfo.ConnectString, CommandType.Text, sql).Tables[0];
                    foreach (DataRow dr in dt.Rows)
                    {
                        dbName.Add(dr["name"].ToString());
                    }
                }

                // {0} receives the database name with ] doubled so it stays inside the brackets.
                // The temp table's columns follow the TABLERESULTS output of DBCC SHOWCONTIG so
                // that INSERT…EXEC can load it. The final SELECT divides the number of user-table
                // rows with ScanDensity under 80 by the number of all user-table rows, using 1
                // when there are none so it yields 0 rather than dividing by zero. For example, 12
                // of 40 rows gives 30.
                string sSql = @"
                    use [{0}]   
                    SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED 
                    set nocount on

                    CREATE TABLE #fraglist (
                    ObjectName CHAR (255),
                    ObjectId INT, 
                    IndexName CHAR (255), 
                    IndexId INT,
                    Lvl INT,
                    CountPages INT,
                    CountRows INT,
                    MinRecSize INT,
                    MaxRecSize INT,
                    AvgRecSize INT,
                    ForRecCount INT,
                    Extents INT,
                    ExtentSwitches INT,
                    AvgFreeBytes INT,
                    AvgPageDensity INT,
                    ScanDensity DECIMAL,
                    BestCount INT,
                    ActualCount INT,
                    LogicalFrag DECIMAL,
                    ExtentFrag DECIMAL)

                    insert into #fraglist
                    exec('dbcc showcontig with TABLERESULTS,ALL_INDEXES ,fast')

                    select (select count(1) as icount from #fraglist where ScanDensity<80 and objectproperty(ObjectID,'IsUserTable')=1)/(case when count(1) = 0 then 1 else cast(count(1) as real) end)*100 
                    from #fraglist 
                    where objectproperty(ObjectID,'IsUserTable')=1

                    drop table #fraglist";

                if (dbName.Count > 0)
                {
                    using (SqlConnection conn = new SqlConnection(ConfigInfo.ConnectString))
                    {
                        if (conn.State != ConnectionState.Open)
                        {
                            conn.Open();
                        }
                        SqlCommand cmd = conn.CreateCommand();
                        // 600 seconds per statement; the same command object is reused for every
                        // database in the loop.
                        cmd.CommandTimeout = 600;

                        foreach (string item in dbName)
                        {
                            cmd.CommandText = string.Format(sSql, item.Replace("]", "]]"));
                            // ExecuteScalar returns the percentage from the final SELECT. Rounding
                            // to two places means 30.004 becomes 30 and is not above the
                            // threshold.
                            double blancePer = Math.Round(Convert.ToDouble(cmd.ExecuteScalar()), 2);
                            // Strictly above 30: a database at exactly 30% goes to the no-rebuild
                            // list instead.
                            if (blancePer > 30)
                            {
                                wrkR.IsSuccessful = false;
                                wrkR.Message.Add(string.Format(castSucc, item, blancePer));
                                this.m_lstRepair.Add(item);
                            }
                            else
                            {
                                sbFailedDb.Append(item + ", ");
                            }
                        }
                        if (conn.State != ConnectionState.Closed)
                        {
                            conn.Close();
                        }
                    }
                }

                if (sbFailedDb.Length > 0)
                {
                    wrkR.IsSuccessful = true;
                    // Removes the trailing ", " left by the loop, so "A, B, " becomes "A, B" in
                    // the message.
                    wrkR.Message.Add(string.Format(castFailed, sbFailedDb.Remove(sbFailedDb.Length - 2, 2)));
                }

                // Whether a rebuild is needed is carried by the repair mode and the messages.
                // IsSuccessful ends up true in both branches because of the assignment that
                // follows.
                if (this.m_lstRepair.Count > 0)
                {
                    wrkR.IsSuccessful = false;
                    m_repairMode = enu_RepairMode.Auto;
                }
                else
                {
                    m_repairMode = enu_RepairMode.None;
                }

                wrkR.IsSuccessful = true;
                wrkR.WorkStatus = true;

            }
            catch (Exception ex)
            {
                wrkR.Message.Add(ResManager.LoadKDString("检测数据库表的数据和索引的碎片信息失败。", "013003051682", SubSystemType.Tools));
                wrkR.ErrorMessage = ex.Message;
                wrkR.WorkStatus = false;
                // Databases queued before the exception stay in m_lstRepair, and manual repair is
                // requested.
                m_repairMode = enu_RepairMode.Manual;
            }

            return wrkR;
        }
        /// <summary>
        /// 修复索引，重建索引
        /// </summary>
        /// <param name="sName"></param>
        /// <returns></returns>
        public override WorkResult Repair(string sName)
        {
            WorkResult wrkR = new WorkResult();
            try
            {
                // An empty list means Check queued nothing, so a fresh result without messages is
                // returned.
                if (m_lstRepair.Count <= 0)
                {
                    return wrkR;
                }
                string sql = "";
                // The first four characters of ProductVersion select the script. For example,
                // "8.00.2039" gives "8.00", while "10.50.1600" gives "10.5", which falls to the
                // default branch. A version string shorter than four characters throws and ends in
                // the catch.
                string versionString = SqlHelper.ExecuteScalar(ConfigInfo.ConnectString, CommandType.Text, "select serverproperty(N'ProductVersion') as ProductVersion").ToString().Substring(0, 4);
                switch (versionString)
                {
                    case "8.00":
                        // For 8.00, a cursor walks the user tables in sysobjects and runs DBCC
                        // DBREINDEX on them one at a time.
                        sql = @"
                                USE [{0}]
                                SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED
                                SET NOCOUNT ON
                                DECLARE @tablename NVARCHAR (128)
                                DECLARE @execstr   NVARCHAR (255)
                                DECLARE tables CURSOR FOR
                                SELECT name
                                FROM sysobjects
                                WHERE xtype = 'U'

                                OPEN tables
                                FETCH NEXT
                                FROM tables
                                INTO @tablename

                                WHILE @@FETCH_STATUS = 0
                                BEGIN
                                    SELECT @execstr = 'DBCC DBREINDEX('''+ RTRIM(@tablename)+''') WITH NO_INFOMSGS'
                                    EXEC (@execstr)
                                    FETCH NEXT
                                    FROM tables 
                                    INTO @tablename
                                END

                                CLOSE tables
                                DEALLOCATE tables";
                        break;
                    case "9.00":
                    case "10.0":
                    default:
                        // All other versions concatenate one DBCC DBREINDEX call per row of
                        // sys.tables into a single batch and execute it once.
                        sql = @"
                                USE [{0}]
                                DECLARE @sql NVARCHAR(max)
                                SET @sql=''
                                SELECT @sql=@sql+' DBCC DBREINDEX('''+name +''')  WITH NO_INFOMSGS' FROM sys.tables 
                                EXEC(@sql)";
                        break;
                }

                using (SqlConnection conn = new SqlConnection(ConfigInfo.ConnectString))
                {
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                    SqlCommand cmd = conn.CreateCommand();
                    // 900 seconds per database, since each command rebuilds the indexes of every
                    // table in that database.
                    cmd.CommandTimeout = 900;

                    foreach (string item in this.m_lstRepair)
                    {
                        // Each queued name fills USE [{0}] with ] doubled. An exception stops the
                        // loop, leaving earlier databases already rebuilt.
                        cmd.CommandText = string.Format(sql, item.Replace("]", "]]"));
                        cmd.ExecuteNonQuery();
                    }
                    if (conn.State != ConnectionState.Closed)
                    {
                        conn.Close();
                    }
                }

                wrkR.Message.Add(ResManager.LoadKDString("重建数据库的索引成功。", "013003051683", SubSystemType.Tools));
                wrkR.WorkStatus = true;
                wrkR.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                wrkR.Message.Add(ResManager.LoadKDString("重建数据库的索引失败。", "013003051684", SubSystemType.Tools));
                wrkR.ErrorMessage = ex.Message;
                wrkR.WorkStatus = false;
                wrkR.IsSuccessful = false;
            }

            return wrkR;
        }
    }
}
