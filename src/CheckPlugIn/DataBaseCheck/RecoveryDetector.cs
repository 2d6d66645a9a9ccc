/*
 * Finds databases that are not in the simple recovery model and can switch them to it. Check
 * limits itself to ConfigInfo.CurrentDb when that is set, and otherwise checks all user databases.
 * It reads each database's RECOVERY property, groups the names into simple, full and bulk-logged,
 * and stores the full and bulk-logged names in m_lstRepair. Repair alters each stored database to
 * SIMPLE, so it relies on a preceding Check on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace K3CloudAssistant.Common.CheckPlugIn.DataBaseCheck
{
    /// <summary>
    /// 检测数据库的故障还原模式
    /// </summary>
    public class RecoveryDetector : AbstractDetector
    {
        /// <summary>
        /// Each Check that passes the connection test replaces it with a new list; Repair reads it,
        /// and throws into its catch if it is still null.
        /// </summary>
        private List<string> m_lstRepair;

        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult wrkR = new WorkResult();
            try
            {
                if (!(ConfigInfo.CanConnectToDataBase))
                {
                    wrkR.Message.Add(ResManager.LoadKDString("检测数据库的故障还原模式失败。", "013003051529", SubSystemType.Tools));
                    wrkR.Message.Add(ResManager.LoadKDString("数据库连接失败，请检查数据库设置是否正确。", "013003050888", SubSystemType.Tools));
                    m_repairMode = enu_RepairMode.Manual;
                    wrkR.IsSuccessful = false;
                    return wrkR;
                }
                this.m_lstRepair = new List<string>();
                string castSucc = ResManager.LoadKDString("数据库 [{0}] 的故障还原模式已经设置为简单模式。", "013003051527", SubSystemType.Tools);
                // This template is not loaded from resources. The second argument is the mode name
                // inserted into the message.
                string castFailedF = "数据库 [\r\n{0}] 的故障还原模式为[{1}]，建议设置为简单模式。";

                StringBuilder sbSucc = new StringBuilder();
                StringBuilder sbFailedF = new StringBuilder();
                StringBuilder sbFailedB = new StringBuilder();
                string sql = @"select name
    from sysdatabases
   where name not in('master', 'model', 'msdb', 'pubs', 'northwind', 'tempdb')";
                // A non-empty CurrentDb replaces the query so only that database is checked;
                // quotes are doubled to keep the name inside the literal.
                if (ConfigInfo.CurrentDb.Length > 0)
                {
                    sql = @"select name
    from sysdatabases
   where name ='" + ConfigInfo.CurrentDb.Replace("'", "''") + @"'";
                }

                // For RECOVERY this returns SIMPLE, FULL or BULK_LOGGED. Any other value, such as
                // NULL, falls through the switch, and the database appears in no list.
                string sqlFORRecMode = "SELECT DATABASEPROPERTYEX(N'{0}', N'RECOVERY') as RecoveryMode";
                DataTable dt = SqlHelper.ExecuteDataset(ConfigInfo.ConnectString, CommandType.Text, sql).Tables[0];
                DataTable dtFORRecMode = null;
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        string dbName = dr["name"].ToString();
                        dtFORRecMode = SqlHelper.ExecuteDataset(ConfigInfo.ConnectString, CommandType.Text, string.Format(sqlFORRecMode, dbName.Replace("'", "''"))).Tables[0];
                        if (dtFORRecMode.Rows.Count > 0)
                        {
                            switch (dtFORRecMode.Rows[0]["RecoveryMode"].ToString().ToUpper())
                            {
                                case "SIMPLE":
                                    // Simple names end with a line break, the others with a comma
                                    // and a line break. The Remove calls below strip the last two
                                    // characters, so "A,\r\nB,\r\n" becomes "A,\r\nB".
                                    sbSucc.Append(dbName + "\r\n");
                                    break;
                                case "FULL":
                                    sbFailedF.Append(dbName + ",\r\n");
                                    this.m_lstRepair.Add(dbName);
                                    break;
                                case "BULK_LOGGED":
                                    sbFailedB.Append(dbName + ",\r\n");
                                    this.m_lstRepair.Add(dbName);
                                    break;
                            }
                        }
                    }
                }
                if (sbFailedF.Length > 0)
                {
                    wrkR.Message.Add(string.Format(castFailedF, sbFailedF.Remove(sbFailedF.Length - 2, 2).ToString(), "完整模式"));
                }

                if (sbFailedB.Length > 0)
                {
                    wrkR.Message.Add(string.Format(castFailedF, sbFailedB.Remove(sbFailedB.Length - 2, 2).ToString(), "大量日志模式"));
                }
                if (sbSucc.Length > 0)
                {
                    wrkR.Message.Add(string.Format(castSucc, sbSucc.Remove(sbSucc.Length - 2, 2).ToString()));
                }

                // Any full or bulk-logged database fails the check and enables automatic repair.
                if (this.m_lstRepair.Count > 0)
                {
                    this.m_repairMode = enu_RepairMode.Auto;
                    wrkR.IsSuccessful = false;
                }
                else
                {
                    this.m_repairMode = enu_RepairMode.None;
                    wrkR.IsSuccessful = true;
                }
                wrkR.WorkStatus = true;
            }
            catch (Exception ex)
            {
                wrkR.Message.Add(ResManager.LoadKDString("检测数据库的故障还原模式失败。", "013003051529", SubSystemType.Tools));
                wrkR.ErrorMessage = ex.Message;
                wrkR.IsSuccessful = false;
                wrkR.WorkStatus = false;
            }

            return wrkR;
        }

        public override WorkResult Repair(string sName)
        {
            WorkResult wrkR = new WorkResult();
            try
            {
                // If nothing was queued, success is returned without a message.
                if (this.m_lstRepair.Count > 0)
                {
                    string sql = @"ALTER DATABASE [{0}] SET RECOVERY SIMPLE";
                    foreach (string item in m_lstRepair)
                    {
                        // ] is doubled so the name stays inside the ALTER DATABASE brackets. Each
                        // statement runs separately, so an exception stops the loop and earlier
                        // databases keep the new mode.
                        SqlHelper.ExecuteNonQuery(ConfigInfo.ConnectString, CommandType.Text, string.Format(sql, item.Replace("]", "]]")));
                    }
                    wrkR.Message.Add(ResManager.LoadKDString("已修复数据库的故障还原模式为简单模式。", "013003051530", SubSystemType.Tools));
                }
                wrkR.IsSuccessful = true;
                wrkR.WorkStatus = true;
            }
            catch (Exception ex)
            {
                wrkR.Message.Add(ResManager.LoadKDString("修复数据库的故障还原模式失败。", "013003051531", SubSystemType.Tools));
                wrkR.ErrorMessage = ex.Message;
                wrkR.WorkStatus = false;
                wrkR.IsSuccessful = false;
            }

            return wrkR;
        }
    }
}
