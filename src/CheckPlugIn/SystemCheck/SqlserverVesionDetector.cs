/*
 * Reports the SQL Server product version of the configured database and maps its major number to a
 * release name. It queries serverproperty('productversion') over ConfigInfo.ConnectString and
 * reads the first row. When no connection is possible, it reports that and fails with Manual
 * repair before any query runs. Repair returns null.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace K3CloudAssistant.Common.CheckPlugIn.SystemCheck
{
    /// <summary>
    /// 数据库类型
    /// </summary>
    public class SqlserverVesionDetector : AbstractDetector
    {
        /// <summary>
        /// 数据库信息检测
        /// </summary>
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult Wr = new WorkResult();
            if (deteClass.Count > 0)
            {
                DetectorClass dc = deteClass[0];
            }
            try
            {
                // WorkStatus is set true on this early return, so the check counts as run but
                // unsuccessful.
                if (!ConfigInfo.CanConnectToDataBase)
                {
                    Wr.Message.Add("数据库连接失败，未能获取安装Sql Server版本信息。");
                    Wr.Message.Add("Sql Server信息检测正常。");
                    Wr.IsSuccessful = false;
                    m_repairMode = enu_RepairMode.Manual;
                    Wr.WorkStatus = true;
                    return Wr;
                }
                string strTemplet = "{0}机器上安装Sql Server版本为{1}({2})";
                string strNullTemplet = "{0}机器上未安装Sql Server";
                string[] arrClass = { "数据库服务器" };
                string sql = "select serverproperty('productversion') as version";
                // A single SELECT of serverproperty yields exactly one row, so Rows[0] holds the
                // version text.
                string ver = SqlHelper.ExecuteDataset(ConfigInfo.ConnectString, CommandType.Text, sql).Tables[0].Rows[0]["version"].ToString();

                    if (string.IsNullOrEmpty(ver))
                    {
                        Wr.Message.Add(string.Format(strNullTemplet, arrClass[0]));
                    }
                    else
                    {

                        string dbver = "";
                        // The major number is the text before the first dot. A major number of 9
                        // gives 2005. A version starting "10.50" gives 2008 R2, and any other 10
                        // gives 2008. 11 gives 2012, below 9 gives 2000, and 12 or more gives
                        // 版本未知. Text without a dot makes IndexOf return -1, and the exception from
                        // Substring goes to the catch.
                        int v = System.Convert.ToInt32(ver.Substring(0, ver.IndexOf(".")));
                        switch (v)
                        {
                            case 9:
                                dbver = "2005";
                                break;
                            case 10:
                                dbver = ver.StartsWith("10.50") ? "2008 R2" : "2008";
                                break;
                            default:
                                if (v < 9)
                                {
                                    dbver = "2000";
                                }
                                else if (v == 11)
                                {
                                    dbver = "2012";
                                }
                                else
                                {
                                    dbver = "版本未知";
                                }
                                break;

                        }
                        Wr.Message.Add(string.Format(strTemplet, arrClass[0], ver, dbver));
                    }
                // This is reached for an empty version as well, so a missing version still reports
                // success.
                Wr.Message.Add("Sql Server信息检测正常。");
                Wr.IsSuccessful = true;
                m_repairMode = enu_RepairMode.None;
                Wr.WorkStatus = true;
            }
            catch (System.Exception ex)
            {
                Wr.WorkStatus = false;
                Wr.IsSuccessful = false;
                Wr.ErrorMessage = ex.Message;
                Wr.Message.Add("Sql Server信息检测失败。");
                m_repairMode = enu_RepairMode.Manual;
            }
            return Wr;
        }

        /// <summary>
        /// Sql Server修正
        /// </summary>
        public override WorkResult Repair(string sName)
        {

            return null;
        }
    }
}
