/*
 * Reports the size of selected databases and the free space on the drive holding each one's file.
 * Check runs three queries up front: user databases with their drive letter, sp_helpdb, and
 * xp_fixeddrives. For each database named KDAcctDB, or appearing as "DataBase=name" in the
 * connection catalog string, it looks up its size and drive in the other two tables and adds one
 * message. It never requests repair, and Repair returns null.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace K3CloudAssistant.Common.CheckPlugIn.DataBaseCheck
{
    /// <summary>
    /// 检测K/3账套所占空间大小和所在磁盘剩余空间大小。
    /// </summary>
    public class K3DBDiskDetector : AbstractDetector
    {
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult wrkR = new WorkResult();
            try
            {
                if (!(ConfigInfo.CanConnectToDataBase))
                {
                    wrkR.Message.Add("检测数据库文件大小和所在磁盘剩余空间大小失败。");
                    wrkR.Message.Add(ResManager.LoadKDString("数据库连接失败，请检查数据库设置是否正确。", "013003050888", SubSystemType.Tools));
                    m_repairMode = enu_RepairMode.Manual;
                    wrkR.IsSuccessful = false;
                    return wrkR;
                }

                string castInfo = ResManager.LoadKDString("数据库[{0}]所占空间为{1}，所在磁盘剩余空间为{2}。", "013003050859", SubSystemType.Tools);
                // drive is the first character of the file path, e.g. D for a path starting with
                // "D:\", which matches the drive column of xp_fixeddrives.
                string sqlDatabase = @"select name, substring(filename, 1, 1) as drive
                    from sysdatabases
                    where name not in('master', 'model', 'msdb', 'pubs', 'northwind', 'tempdb')";
                string sqlhelpDb = "sp_helpdb";
                string sqlfixedDrives = "xp_fixeddrives";
                DataTable dtDatabase = SqlHelper.ExecuteDataset(ConfigInfo.ConnectString, CommandType.Text, sqlDatabase).Tables[0];
                DataTable dtHelpDatabase = SqlHelper.ExecuteDataset(ConfigInfo.ConnectString, CommandType.Text, sqlhelpDb).Tables[0];
                DataTable dtfixedDrives = SqlHelper.ExecuteDataset(ConfigInfo.ConnectString, CommandType.Text, sqlfixedDrives).Tables[0];
                DataRow[] drsHelpDb = null;
                string dbName = "";
                string driver = "";
                UInt64 diskFree = 0;
                double dbSize = 0;
                if (dtDatabase != null && dtDatabase.Rows.Count > 0)
                {
                    foreach (DataRow dr in dtDatabase.Rows)
                    {
                        dbName = dr["name"].ToString();
                        driver = dr["drive"].ToString();
                        // 关键字比较
                        if (((string)dbName).ToString().Equals("KDAcctDB") || ConfigInfo.ConnDBCatalogString.IndexOf("DataBase=" + dbName) >= 0)
                        {
                            //得到数据库[dbName]占用的大小
                            drsHelpDb = dtHelpDatabase.Select("name = '" + dbName.Replace("'", "''") + "'");
                            // sp_helpdb reports db_size as text such as "120.50 MB"; the first
                            // space-separated piece, 120.50, is parsed as megabytes.
                            if (drsHelpDb.Length != 0)
                            {
                                dbSize = double.Parse(drsHelpDb[0]["db_size"].ToString().Trim().Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries)[0]);
                            }
                            // Single quotes are doubled because the value is embedded in a
                            // DataTable.Select filter expression.
                            drsHelpDb = dtfixedDrives.Select("drive = '" + driver.Replace("'", "''") + "'");
                            if (drsHelpDb.Length != 0)
                            {
                                // Column 1 of xp_fixeddrives holds the free space in megabytes.
                                diskFree = Convert.ToUInt64(drsHelpDb[0][1]);
                            }
                            // Both values are in megabytes and are multiplied by 1024 twice before
                            // ChangeDiskSizeToUnit formats them, e.g. 120.5 becomes 126353408.
                            wrkR.Message.Add(string.Format(castInfo, dbName, SystemInfoHelper.ChangeDiskSizeToUnit(dbSize * 1024 * 1024), SystemInfoHelper.ChangeDiskSizeToUnit(diskFree * 1024 * 1024)));
                        }
                    }

                }

                // The check is informational: once the queries succeed it passes with no repair
                // offered.
                wrkR.WorkStatus = true;
                m_repairMode = enu_RepairMode.None;
                wrkR.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                wrkR.Message.Add(ResManager.LoadKDString("检测K/3账套所占空间大小和磁盘剩余空间大小失败。", "013003050860", SubSystemType.Tools));
                wrkR.ErrorMessage = ex.Message;
                wrkR.IsSuccessful = false;
                wrkR.WorkStatus = false;
                m_repairMode = enu_RepairMode.Manual;
            }

            return wrkR;
        }

        public override WorkResult Repair(string sName)
        {
            return null;
        }
    }
}
