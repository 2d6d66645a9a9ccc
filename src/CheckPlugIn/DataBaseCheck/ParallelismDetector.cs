/*
 * Checks the server's max degree of parallelism and, on request, sets it to 1. Check reads the
 * processor count through xp_msver. With more than one processor it reads the setting through
 * sp_configure, and any run value other than 1 is flagged for automatic repair. Repair needs no
 * state from Check and writes the value 1 directly.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace K3CloudAssistant.Common.CheckPlugIn.DataBaseCheck
{
    /// <summary>
    /// 数据库是否禁用了CPU并行。
    /// </summary>
    public class ParallelismDetector : AbstractDetector
    {
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult wrkR = new WorkResult();
            try
            {
                if (!(ConfigInfo.CanConnectToDataBase))
                {
                    wrkR.Message.Add("数据库是否禁用了CPU并行检测失败。");
                    wrkR.Message.Add(ResManager.LoadKDString("数据库连接失败，请检查数据库设置是否正确。", "013003050888", SubSystemType.Tools));
                    m_repairMode = enu_RepairMode.Manual;
                    wrkR.IsSuccessful = false;
                    return wrkR;
                }

                string sqlmsver = "exec master..xp_msver N'ProcessorCount'";
                // The setting is an advanced option, so show advanced options is turned on to read
                // it and off again afterwards. The first result set is the setting's row, whose
                // run_value column holds the active value.
                string sqlcpu = @"exec sp_configure 'show advanced options', 1 
                    reconfigure
                    exec sp_configure N'max degree of parallelism'
                    exec sp_configure 'show advanced options', 0 
                    reconfigure";

                DataTable dtmsver = SqlHelper.ExecuteDataset(ConfigInfo.ConnectString, CommandType.Text, sqlmsver).Tables[0];
                if (dtmsver != null && dtmsver.Rows.Count > 0)
                {
                    // The first row's Internal_Value is the logical processor count. With 1
                    // processor parallelism cannot occur, so the setting is not read.
                    int processorCount = Convert.ToInt32(dtmsver.Rows[0]["Internal_Value"]);
                    if (processorCount > 1)
                    {
                        dtmsver = SqlHelper.ExecuteDataset(ConfigInfo.ConnectString, CommandType.Text, sqlcpu).Tables[0];
                        // An empty result from sp_configure adds no message and leaves the repair
                        // mode as it was.
                        if (dtmsver.Rows.Count > 0)
                        {
                            if (Convert.ToInt32(dtmsver.Rows[0]["run_value"]) != 1)// SQL默认0，不是1的时候都有可能存在问题，比如2147483647
                            {
                                wrkR.Message.Add(string.Format(ResManager.LoadKDString("SQL Server的CPU个数为{0}，建议取消并行。", "013003051023", SubSystemType.Tools), processorCount));
                                // Auto lets the caller run Repair, which writes the value 1.
                                m_repairMode = enu_RepairMode.Auto;
                                wrkR.IsSuccessful = false;
                            }
                            else
                            {
                                wrkR.Message.Add(string.Format(ResManager.LoadKDString("SQL Server的CPU个数为{0}，没有启用并行。", "013003051024", SubSystemType.Tools), processorCount));
                                m_repairMode = enu_RepairMode.None;
                                wrkR.IsSuccessful = true;
                            }
                        }
                    }
                    else
                    {
                        wrkR.Message.Add(ResManager.LoadKDString("SQL Server的CPU个数为1，没有并行。", "013003051025", SubSystemType.Tools));
                        m_repairMode = enu_RepairMode.None;
                        wrkR.IsSuccessful = true;
                    }

                }

                wrkR.WorkStatus = true;
            }
            catch (Exception ex)
            {
                wrkR.Message.Add(ResManager.LoadKDString("检测SQL Server的CPU并行失败。", "013003051026", SubSystemType.Tools));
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
                // Advanced options are turned on so the value can be set to 1, then turned off.
                // The final RECONFIGURE WITH OVERRIDE applies both pending changes.
                string sqlcpu = @"exec sp_configure 'show advanced options', 1 
                    reconfigure
                    exec sp_configure N'max degree of parallelism', 1
                    exec sp_configure 'show advanced options', 0
                    RECONFIGURE WITH OVERRIDE";
                SqlHelper.ExecuteNonQuery(ConfigInfo.ConnectString, CommandType.Text, sqlcpu);
                wrkR.Message.Add(ResManager.LoadKDString("已成功取消SQL Server的CPU并行。", "013003051027", SubSystemType.Tools));
                wrkR.WorkStatus = true;
                wrkR.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                wrkR.Message.Add(ResManager.LoadKDString("取消SQL Server的CPU并行失败。", "013003051028", SubSystemType.Tools));
                wrkR.ErrorMessage = ex.Message;
                wrkR.WorkStatus = false;
                wrkR.IsSuccessful = false;
            }

            return wrkR;
        }
    }
}
