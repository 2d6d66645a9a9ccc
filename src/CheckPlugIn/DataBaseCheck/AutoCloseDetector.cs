/*
 * Finds user databases whose AUTO_CLOSE option is on and can turn it off. Check lists every
 * database except the system and sample ones named in the query and reads IsAutoClose for each. It
 * builds two comma-separated name lists for the report and keeps the enabled ones in m_lstRepair.
 * Repair runs ALTER DATABASE … SET AUTO_CLOSE OFF for each name in that list, so it relies on an
 * earlier Check on the same instance. Both methods pause 500 ms before working.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading;

namespace K3CloudAssistant.Common.CheckPlugIn.DataBaseCheck
{
    public class AutoCloseDetector : AbstractDetector
    {
        /// <summary>
        /// Names found with AUTO_CLOSE on. Each Check that gets past the connection test creates it
        /// afresh, and Repair reads it. Before any such Check it is null, and Repair's access
        /// throws into its catch block.
        /// </summary>
        List<string> m_lstRepair;

        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            Thread.Sleep(500);
            WorkResult wkrs = new WorkResult();
            try
            {
                if (!ConfigInfo.CanConnectToDataBase) //如果数据库连接失败，返回错误信息
                {
                    wkrs.Message.Add("数据库自动关闭属性检测失败。");
                    wkrs.Message.Add(ResManager.LoadKDString("数据库连接失败，请检查数据库设置是否正确。", "013003050888", SubSystemType.Tools));
                    m_repairMode = enu_RepairMode.Manual;
                    wkrs.IsSuccessful = false;
                    return wkrs;
                }

                //实例化需要修复的项目列表
                m_lstRepair = new List<string>();

                #region 初始化变量
                const string Message_1 = "数据库 [{0}] 已禁用自动关闭属性。";
                const string Message_2 = "数据库 [{0}] 的自动关闭属性已启用，建议禁用。";
                StringBuilder sb_1_Exist = new StringBuilder();
                StringBuilder sb_2_Exist = new StringBuilder();
                const string strSql_1 = @"select name
                    from sysdatabases
                    where name not in('master', 'model', 'msdb', 'pubs', 'northwind', 'tempdb')";
                // The name goes into an N'' literal, so single quotes in it are doubled before
                // formatting; DATABASEPROPERTYEX returns 1 when the option is on.
                const string strSql_2 = @"SELECT DATABASEPROPERTYEX(N'{0}', N'IsAutoClose') as IsAutoClose";
                DataTable dataTable_s1 = SqlHelper.ExecuteDataset(ConfigInfo.ConnectString, CommandType.Text, strSql_1).Tables[0];
                DataTable dataTable_s2 = null;
                #endregion

                #region 检查是否存在自动关闭属性已启用的数据库
                if (dataTable_s1 != null && dataTable_s1.Rows.Count > 0)
                {
                    foreach (DataRow dr_s1 in dataTable_s1.Rows)
                    {
                        string name_s = dr_s1["name"].ToString();

                        dataTable_s2 = SqlHelper.ExecuteDataset(ConfigInfo.ConnectString, CommandType.Text, string.Format(strSql_2, name_s.Replace("'", "''"))).Tables[0];
                        {
                            if (dataTable_s2.Rows.Count > 0)
                            {
                                // A NULL property value reads as an empty string here and is
                                // counted as disabled.
                                if (dataTable_s2.Rows[0]["IsAutoClose"].ToString() == "1")
                                {
                                    sb_1_Exist.Append(name_s + ", ");
                                    m_lstRepair.Add(name_s);
                                }
                                else
                                {
                                    sb_2_Exist.Append(name_s + ", ");
                                }
                            }
                        }
                    }
                }
                #endregion

                #region 生成Message的信息
                // sb_1_Exist holds the enabled databases and so pairs with Message_2, the warning.
                // Remove strips the last ", " separator, so "A, B, " prints as "A, B".
                if (sb_1_Exist.Length > 0)
                    wkrs.Message.Add(string.Format(Message_2, sb_1_Exist.Remove(sb_1_Exist.Length - 2, 2)));
                if (sb_2_Exist.Length > 0)
                    wkrs.Message.Add(string.Format(Message_1, sb_2_Exist.Remove(sb_2_Exist.Length - 2, 2)));
                #endregion

                // Any enabled database makes the check fail with automatic repair. Otherwise it
                // passes, including when the query lists no user databases.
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
                // The repair mode is not assigned here, so it keeps its earlier value.
                wkrs.Message.Add("检测数据库的自动关闭属性失败。");
                wkrs.ErrorMessage = exp.Message;
                wkrs.IsSuccessful = false;
                wkrs.WorkStatus = false;
            }
            return wkrs;
        }

        #region 执行待修复的检测项
        public override WorkResult Repair(string sName)
        {
            Thread.Sleep(500);
            WorkResult wkrs = new WorkResult();
            try
            {
                wkrs.IsSuccessful = true;

                // An empty list is reported as a failed repair with nothing to do, while
                // WorkStatus is still set to true.
                if (m_lstRepair.Count > 0)
                {
                    const string strSql_3 = @"ALTER DATABASE [{0}] SET AUTO_CLOSE OFF";
                    //修复数据
                    foreach (string name_s in m_lstRepair)
                    {
                        // Inside brackets only ] needs escaping, so it is doubled. Each statement
                        // runs on its own, and a failure stops the loop after earlier databases
                        // have already been altered.
                        SqlHelper.ExecuteNonQuery(ConfigInfo.ConnectString, CommandType.Text, string.Format(strSql_3, name_s.Replace("]", "]]")));
                    }
                    wkrs.Message.Add("已取消数据库的自动关闭属性。");
                }
                else
                {
                    wkrs.Message.Add("未找到需要修复的数据库。");
                    wkrs.IsSuccessful = false;
                }
                wkrs.WorkStatus = true;
            }
            catch (Exception exp)
            {
                wkrs.Message.Add("修复数据库的自动关闭属性失败。");
                wkrs.ErrorMessage = exp.Message;
                wkrs.WorkStatus = false;
                wkrs.IsSuccessful = false;
            }
            return wkrs;
        }
        #endregion
    }
}
