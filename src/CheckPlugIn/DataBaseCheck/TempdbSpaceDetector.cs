/*
 * Warns when the disk holding tempdb has less than 2 GB free, using two queries on the configured
 * database. The first gets the drive letter of tempdb's file from sysdatabases, and the second
 * gets the free space per drive from xp_fixeddrives. The two results are joined by drive letter
 * with DataTable.Select. When any step returns no rows, no message is added and the result keeps
 * its defaults apart from WorkStatus. Repair returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
namespace K3CloudAssistant.Common.CheckPlugIn.DataBaseCheck
{
    /// <summary>
    /// 检测Tempdb数据库所在的目录空间情况
    /// </summary>
    public class TempdbSpaceDetector : AbstractDetector
    {
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult result = new WorkResult();

            try
            {
                if (!ConfigInfo.CanConnectToDataBase)
                {
                    result.Message.Add("检测TEMPDB数据库所在的目录空间情况失败。");
                    result.Message.Add(ResManager.LoadKDString("数据库连接失败，请检查数据库设置是否正确。", "013003050888", SubSystemType.Tools));
                    m_repairMode = enu_RepairMode.Manual;
                    result.IsSuccessful = false;
                    return result;
                }

                // Only the first character of the file path is kept, which is the drive letter;
                // for example, C:\Data\tempdb.mdf gives C.
                string strSql1 =
                    @"select name, substring(filename, 1, 1) as drive
                    from sysdatabases
                    where name = 'tempdb'";

                // xp_fixeddrives returns one row per fixed drive, with its letter and its free
                // space in MB.
                string strSql2 =
                    @"exec xp_fixeddrives";

                DataTable dt1 = SqlHelper.ExecuteDataset(ConfigInfo.ConnectString, CommandType.Text, strSql1).Tables[0];
                if (dt1.Rows.Count > 0)
                {
                    DataTable dt2 = SqlHelper.ExecuteDataset(ConfigInfo.ConnectString, CommandType.Text, strSql2).Tables[0];
                    if (dt2.Rows.Count > 0)
                    {
                        string driver = dt1.Rows[0]["drive"].ToString();

                        // The letter is put into a Select filter string and matched against the
                        // drive column.
                        DataRow[] rows = dt2.Select("drive = '" + driver + "'");
                        if (rows.Length > 0)
                        {
                            // Column 1 holds the free megabytes, and dividing by 1024 gives GB. So
                            // 1536 MB gives 1.5 and triggers the warning, while 2048 MB does not.
                            double freeSize = double.Parse(rows[0][1].ToString());
                            if ((freeSize / 1024) < 2)
                            {
                                // freeSize * 1024 * 1024 converts megabytes to bytes before
                                // ChangeDiskSizeToUnit formats the figure.
                                result.Message.Add(string.Format(ResManager.LoadKDString("Tempdb数据库所在磁盘({0}:)剩余空间大小为{1}，建议调整到空间更大的磁盘上。", "013003051536", SubSystemType.Tools), driver, SystemInfoHelper.ChangeDiskSizeToUnit(freeSize * 1024 * 1024)));
                                result.IsSuccessful = false;
                                m_repairMode = enu_RepairMode.Manual;
                            }
                            else
                            {
                                result.IsSuccessful = true;
                                result.Message.Add(string.Format(ResManager.LoadKDString("Tempdb数据库所在磁盘({0}:)剩余空间大小为{1}，无需调整。", "013003051537", SubSystemType.Tools), driver, SystemInfoHelper.ChangeDiskSizeToUnit(freeSize * 1024 * 1024)));
                            }
                        }
                    }
                }

                // Reached even when no matching drive row was found, so a missing row ends with
                // WorkStatus true and no message.
                result.WorkStatus = true;

            }
            catch (Exception ex)
            {
                result.Message.Add(ResManager.LoadKDString("检测Tempdb数据库所在磁盘剩余空间大小失败。", "013003051538", SubSystemType.Tools));
                result.ErrorMessage = ex.Message;
                result.IsSuccessful = false;
                result.WorkStatus = false;
                m_repairMode = enu_RepairMode.Manual;
            }

            return result;
        }

        public override WorkResult Repair(string sName)
        {
            return null;
        }
    }
}
