/*
 * Lists the compatibility level of each user database on the configured server, skipping the
 * system and sample databases named in the query. Check gives up early with manual repair mode
 * when no connection is possible. Otherwise it reads sys.databases once and adds one message per
 * row. Repair has nothing to do and returns null.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace K3CloudAssistant.Common.CheckPlugIn.DataBaseCheck
{
    /// <summary>
    /// 数据库兼容级别检测。
    /// </summary>
    public class CompatibilityLevelDetector : AbstractDetector
    {
        private List<string> m_lstRepair;

        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult wrkR = new WorkResult();
            try
            {
                if (!(ConfigInfo.CanConnectToDataBase))
                {
                    wrkR.Message.Add("数据库兼容级别检测失败。");
                    wrkR.Message.Add(ResManager.LoadKDString("数据库连接失败，请检查数据库设置是否正确。", "013003050888", SubSystemType.Tools));
                    m_repairMode = enu_RepairMode.Manual;
                    wrkR.IsSuccessful = false;
                    return wrkR;
                }

                this.m_lstRepair = new List<string>();
                string castCompLevel = "数据库 [{0}] 的兼容级别为：{1}";
                // NOLOCK reads the catalog without waiting on locks held by other sessions.
                string sql = @"SELECT name ,compatibility_level ,recovery_model_desc FROM sys.databases WITH(NOLOCK)
                    where name not in('master', 'model', 'msdb', 'pubs', 'northwind', 'tempdb')";
                DataTable dt = SqlHelper.ExecuteDataset(ConfigInfo.ConnectString, CommandType.Text, sql).Tables[0];

                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        wrkR.Message.Add(string.Format(castCompLevel, dr["name"].ToString(), dr["compatibility_level"].ToString()));

                    }
                }

                // Reaching this point means the query ran, so the check passes and no repair is
                // offered, whether zero rows or many came back.
                m_repairMode = enu_RepairMode.None;
                wrkR.IsSuccessful = true;
                wrkR.WorkStatus = true;
            }
            catch (Exception ex)
            {
                wrkR.Message.Add("检测数据库的自动关闭属性失败。");
                wrkR.ErrorMessage = ex.Message;
                wrkR.IsSuccessful = false;
                wrkR.WorkStatus = false;
            }

            return wrkR;
        }

        public override WorkResult Repair(string sName)
        {
            return null;
        }
    }
}
