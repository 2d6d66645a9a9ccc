/*
 * Finds databases with AUTO_SHRINK on and can turn it off. Check reads IsAutoShrink either for the
 * single database named in ConfigInfo.CurrentDb or, when that is empty, for every database except
 * the listed system and sample ones. It reports enabled and disabled names separately and stores
 * the enabled ones in m_lstRepair. Repair sets AUTO_SHRINK OFF for each stored name, so it needs
 * an earlier Check on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace K3CloudAssistant.Common.CheckPlugIn.DataBaseCheck
{
    public class AutoShrinkDetector : AbstractDetector
    {
        /// <summary>
        /// Filled by Check with the databases that have AUTO_SHRINK on and consumed by Repair; it
        /// stays null until a Check gets past the connection test.
        /// </summary>
        List<string> m_lstRepair;

        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult wkrs = new WorkResult();
            try
            {
                if (!ConfigInfo.CanConnectToDataBase) //如果数据库连接失败，返回错误信息
                {
                    wkrs.Message.Add("数据库自动收缩属性检测失败。");
                    wkrs.Message.Add(ResManager.LoadKDString("数据库连接失败，请检查数据库设置是否正确。", "013003050888", SubSystemType.Tools));
                    m_repairMode = enu_RepairMode.Manual;
                    wkrs.IsSuccessful = false;
                    return wkrs;
                }

                //实例化需要修复的项目列表
                m_lstRepair = new List<string>();


                #region 初始化变量
                string Message_1 = ResManager.LoadKDString("数据库 [{0}] 未启用自动收缩属性。", "013003051517", SubSystemType.Tools);
                string Message_2 = ResManager.LoadKDString("数据库 [{0}] 的自动收缩属性已启用，建议取消。", "013003051518", SubSystemType.Tools);
                StringBuilder sb_1_Exist = new StringBuilder();
                StringBuilder sb_2_Exist = new StringBuilder();
                string strSql_1 = @"select name
                    from sysdatabases
                    where name not in('master', 'model', 'msdb', 'pubs', 'northwind', 'tempdb')";
                // A non-empty CurrentDb narrows the query to that one exact name, with single
                // quotes doubled for the literal. The system-database exclusion does not apply in
                // that case.
                if (ConfigInfo.CurrentDb.Length > 0)
                {
                    strSql_1 = "select name\r\n    from sysdatabases\r\n   where name ='" + ConfigInfo.CurrentDb.Replace("'", "''") + "'";
                }
                const string strSql_2 = @"SELECT DATABASEPROPERTYEX(N'{0}', N'IsAutoShrink') as IsAutoShrink";
                DataTable dataTable_s1 = SqlHelper.ExecuteDataset(ConfigInfo.ConnectString, CommandType.Text, strSql_1).Tables[0];
                DataTable dataTable_s2 = null;
                #endregion

                #region 检查是否存在自动收缩属性已启用的数据库
                if (dataTable_s1 != null && dataTable_s1.Rows.Count > 0)
                {
                    foreach (DataRow dr_s1 in dataTable_s1.Rows)
                    {
                        string name_s = dr_s1["name"].ToString();

                        // Quotes are doubled for the N'' literal. The returned row holds 1 when
                        // auto-shrink is on, and a NULL reads as an empty string, which counts as
                        // off.
                        dataTable_s2 = SqlHelper.ExecuteDataset(ConfigInfo.ConnectString, CommandType.Text, string.Format(strSql_2, name_s.Replace("'", "''"))).Tables[0];
                        {
                            if (dataTable_s2.Rows.Count > 0)
                            {
                                if (dataTable_s2.Rows[0]["IsAutoShrink"].ToString() == "1")
                                {
                                    sb_1_Exist.Append(name_s + "  ");
                                    m_lstRepair.Add(name_s);
                                }
                                else
                                {
                                    sb_2_Exist.Append(name_s + "  ");
                                }
                            }
                        }
                    }
                }
                #endregion

                #region 生成Message的信息
                // sb_1_Exist (enabled) goes with Message_2, the advice to turn the option off.
                // Names are separated by two spaces, and Remove cuts the trailing pair, so "A  B
                // " prints as "A  B".
                if (sb_1_Exist.Length > 0)
                    wkrs.Message.Add(string.Format(Message_2, sb_1_Exist.Remove(sb_1_Exist.Length - 2, 2)));
                if (sb_2_Exist.Length > 0)
                    wkrs.Message.Add(string.Format(Message_1, sb_2_Exist.Remove(sb_2_Exist.Length - 2, 2)));
                #endregion

                // Any enabled database means failure with automatic repair; otherwise the check
                // passes, including when the query returned no databases.
                if (m_lstRepair.Count > 0)
                {
                    m_repairMode = enu_RepairMode.Auto;
                    wkrs.IsSuccessful = false;
                }
                else
                {
                    m_repairMode = enu_RepairMode.None;
                    wkrs.IsSuccessful = true;
                }

                wkrs.WorkStatus = true;
            }
            catch (Exception exp)
            {
                wkrs.Message.Add(ResManager.LoadKDString("检测数据库的自动收缩属性失败。", "013003051519", SubSystemType.Tools));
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
                // An empty list still counts as success here, with no message added.
                if (m_lstRepair.Count > 0)
                {
                    const string strSql_3 = @"ALTER DATABASE [{0}] SET AUTO_SHRINK OFF";

                    //修复数据
                    foreach (string name_s in m_lstRepair)
                    {
                        // ] is doubled for the bracketed identifier. A failing ALTER aborts the
                        // rest of the loop, leaving earlier databases already changed.
                        SqlHelper.ExecuteNonQuery(ConfigInfo.ConnectString, CommandType.Text, string.Format(strSql_3, name_s.Replace("]", "]]")));
                    }
                    wkrs.Message.Add(ResManager.LoadKDString("已取消数据库的自动收缩属性。", "013003051520", SubSystemType.Tools));
                }
                wkrs.IsSuccessful = true;
                wkrs.WorkStatus = true;
            }
            catch (Exception exp)
            {
                wkrs.Message.Add(ResManager.LoadKDString("修复数据库的自动收缩属性失败。", "013003051521", SubSystemType.Tools));
                wkrs.ErrorMessage = exp.Message;
                wkrs.WorkStatus = false;
                wkrs.IsSuccessful = false;
            }
            return wkrs;
        }
        #endregion
    }
}
