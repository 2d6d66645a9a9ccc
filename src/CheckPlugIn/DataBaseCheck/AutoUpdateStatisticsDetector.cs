/*
 * Finds databases whose automatic statistics updates are off and can switch them back on. Check
 * picks databases the same way the auto-shrink check does: CurrentDb alone when it is set,
 * otherwise all but the listed system and sample ones. It reads IsAutoUpdateStatistics for each
 * and queues those where the property is not 1. Repair sets AUTO_UPDATE_STATISTICS ON for each
 * queued name, relying on an earlier Check on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace K3CloudAssistant.Common.CheckPlugIn.DataBaseCheck
{
    public class AutoUpdateStatisticsDetector : AbstractDetector
    {
        /// <summary>
        /// Databases with the property off. Check builds it and Repair reads it; it is null until a
        /// Check gets past the connection test.
        /// </summary>
        List<string> m_lstRepair;

        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult wkrs = new WorkResult();
            try
            {
                if (!ConfigInfo.CanConnectToDataBase) //如果数据库连接失败，返回错误信息
                {
                    wkrs.Message.Add("数据库自动更新统计信息属性检测失败。");
                    wkrs.Message.Add(ResManager.LoadKDString("数据库连接失败，请检查数据库设置是否正确。", "013003050888", SubSystemType.Tools));
                    m_repairMode = enu_RepairMode.Manual;
                    wkrs.IsSuccessful = false;
                    return wkrs;
                }

                //实例化需要修复的项目列表
                m_lstRepair = new List<string>();


                #region 初始化变量
                const string Message_1 = "数据库 [{0}] 已启用自动更新统计信息属性。";
                const string Message_2 = "数据库 [{0}] 的自动更新统计信息属性已禁用,需要启用";
                StringBuilder sb_1_Exist = new StringBuilder();
                StringBuilder sb_2_Exist = new StringBuilder();
                string strSql_1 = @"select name
                    from sysdatabases
                    where name not in('master', 'model', 'msdb', 'pubs', 'northwind', 'tempdb')";
                // A non-empty CurrentDb restricts the check to that exact name, with quotes
                // doubled for the literal.
                if (ConfigInfo.CurrentDb.Length > 0)
                {
                    strSql_1 = "select name\r\n    from sysdatabases\r\n   where name ='" + ConfigInfo.CurrentDb.Replace("'", "''") + "'";
                }
                const string strSql_2 = @"SELECT DATABASEPROPERTYEX(N'{0}', N'IsAutoUpdateStatistics') as IsAutoUpdateStatistics";
                DataTable dataTable_s1 = SqlHelper.ExecuteDataset(ConfigInfo.ConnectString, CommandType.Text, strSql_1).Tables[0];
                DataTable dataTable_s2 = null;
                #endregion

                #region 检查是否存在自动更新统计信息属性已禁用的数据库
                if (dataTable_s1 != null && dataTable_s1.Rows.Count > 0)
                {
                    foreach (DataRow dr_s1 in dataTable_s1.Rows)
                    {
                        string name_s = dr_s1["name"].ToString();

                        dataTable_s2 = SqlHelper.ExecuteDataset(ConfigInfo.ConnectString, CommandType.Text, string.Format(strSql_2, name_s.Replace("'", "''"))).Tables[0];
                        {
                            if (dataTable_s2.Rows.Count > 0)
                            {
                                // Here 1 is the healthy value. The else branch, which also catches
                                // a NULL read as an empty string, queues the database for repair.
                                if (dataTable_s2.Rows[0]["IsAutoUpdateStatistics"].ToString() == "1")
                                {
                                    sb_1_Exist.Append(name_s + "  ");
                                }
                                else
                                {
                                    sb_2_Exist.Append(name_s + "  ");
                                    m_lstRepair.Add(name_s);
                                }
                            }
                        }
                    }
                }
                #endregion

                #region 生成Message的信息
                // Disabled names are reported first and set a failure with automatic repair;
                // Remove drops the trailing two-space separator.
                if (sb_2_Exist.Length > 0)
                {
                    wkrs.Message.Add(string.Format(Message_2, sb_2_Exist.Remove(sb_2_Exist.Length - 2, 2)));
                    m_repairMode = enu_RepairMode.Auto;
                    wkrs.IsSuccessful = false;
                }
                if (sb_1_Exist.Length > 0)
                {
                    wkrs.Message.Add(string.Format(Message_1, sb_1_Exist.Remove(sb_1_Exist.Length - 2, 2)));
                    // When both lists have names, this keeps the failure. With only enabled names
                    // it sets success, but the repair mode is not assigned then and keeps its
                    // earlier value. If neither list has names, IsSuccessful and the repair mode
                    // are both left untouched.
                    wkrs.IsSuccessful = m_lstRepair.Count == 0;
                }
                #endregion

                wkrs.WorkStatus = true;
            }
            catch (Exception exp)
            {
                wkrs.Message.Add(ResManager.LoadKDString("检测数据库的自动更新统计信息属性失败。", "013003051524", SubSystemType.Tools));
                wkrs.ErrorMessage = exp.Message;
                wkrs.IsSuccessful = false;
                wkrs.WorkStatus = false;
            }
            return wkrs;
        }

        #region 执行待修复的检测项
        public override WorkResult Repair(string sName)
        {
            WorkResult wkrs = new WorkResult();
            try
            {
                // An empty list is a successful no-op that adds no message.
                if (m_lstRepair.Count > 0)
                {
                    const string strSql_3 = @"ALTER DATABASE [{0}] SET AUTO_UPDATE_STATISTICS ON";

                    //修复数据
                    foreach (string name_s in m_lstRepair)
                    {
                        // ] is doubled for the bracketed name. A failure stops the loop after
                        // earlier databases have already been switched on.
                        SqlHelper.ExecuteNonQuery(ConfigInfo.ConnectString, CommandType.Text, string.Format(strSql_3, name_s.Replace("]", "]]")));
                    }
                    wkrs.Message.Add("已启用数据库的自动更新统计信息属性。");
                }
                wkrs.IsSuccessful = true;
                wkrs.WorkStatus = true;
            }
            catch (Exception exp)
            {
                wkrs.Message.Add(ResManager.LoadKDString("修复数据库的自动更新统计信息属性失败。", "013003051526", SubSystemType.Tools));
                wkrs.ErrorMessage = exp.Message;
                wkrs.WorkStatus = false;
                wkrs.IsSuccessful = false;
            }
            return wkrs;
        }
        #endregion
    }
}
