/*
 * Checks whether SQL Server's AWE memory option suits the server's memory size and architecture,
 * and can switch it on or off. Check asks xp_msver for physical memory and platform. Only for a
 * 32-bit server below version 2012 does it go on to read the current 'awe enabled' setting through
 * sp_configure. It records its verdict in the result, in the inherited repair mode and in
 * config_value. Repair writes config_value back through sp_configure, so Check must run first on
 * the same instance for Repair to use the chosen value; before any Check, Repair writes 1.
 */
using System;
using System.Data;

namespace K3CloudAssistant.Common.CheckPlugIn.DataBaseCheck
{
    public class AWEDetector : AbstractDetector
    {
        /// <summary>
        /// Target value for 'awe enabled', handed from Check to Repair. Check sets 1 when a
        /// large-memory server has AWE off and 0 when a small one has it on; every other outcome
        /// leaves the previous value in place.
        /// </summary>
        int config_value = 1;
        public override WorkResult Check(System.Collections.Generic.List<DetectorClass> deteClass, string sName)
        {
            WorkResult wkrs = new WorkResult();
            try
            {
                if (!ConfigInfo.CanConnectToDataBase) //如果数据库连接失败，返回错误信息
                {
                    wkrs.Message.Add("数据库检测在大内存下是否开启了AWE失败。");
                    wkrs.Message.Add(ResManager.LoadKDString("数据库连接失败，请检查数据库设置是否正确。", "013003050888", SubSystemType.Tools));
                    m_repairMode = enu_RepairMode.Manual;
                    wkrs.IsSuccessful = false;
                    return wkrs;
                }

                // xp_msver returns one row per requested attribute, with Name, Internal_Value and
                // Character_Value columns; the loop below matches Name case-insensitively.
                const string str1 = "exec master..xp_msver N'PhysicalMemory',N'Platform'";
                DataTable dt_1 = null;

                dt_1 = SqlHelper.ExecuteDataset(ConfigInfo.ConnectString, CommandType.Text, str1).Tables[0];

                if (dt_1 != null && dt_1.Rows.Count > 0)
                {
                    int memory = 0; int iCPU = 0; string pattern = "";
                    foreach (System.Data.DataRow dr in dt_1.Rows)
                    {
                        switch (dr["Name"].ToString().ToLower())
                        {
                            case "physicalmemory":
                                memory = Convert.ToInt32(dr["Internal_Value"]);
                                break;
                            case "platform":
                                // Only a platform string containing upper-case X86 counts as
                                // 32-bit, and any other string is taken as 64-bit. If no platform
                                // row comes back, pattern stays empty and the final else branch
                                // reports that AWE is not needed.
                                if (dr["Character_Value"].ToString().Contains("X86"))
                                {
                                    pattern = "32-bit";
                                }
                                else
                                {
                                    pattern = "64-bit";
                                }
                                break;
                        }
                    }
                    // 4G 以上内存
                    iCPU = (int)Math.Round(memory / 1000.0, 0);

                    // iCPU is the memory in MB divided by 1000 and rounded half to even: 8192
                    // gives 8, 3072 gives 3 and 4500 gives 4. The value 4 is the threshold used
                    // below, and only 32-bit servers are examined further.
                    if (pattern == "32-bit")
                    {
                        string version = SqlHelper.GetSqlServerVersion(ConfigInfo.ConnectString);

                        // The first four characters of the version string are parsed as an
                        // integer; a string that is shorter than four characters or not numeric
                        // there throws and ends in the catch block.
                        if (int.Parse(version.Substring(0, 4)) < 2012)//等于或者大于2012则不再开放AWE功能
                        {
                            // The batch shows advanced options, reads 'awe enabled' and hides the
                            // options again. The read is the statement that returns rows here, so
                            // Tables[0] holds its row with a config_value column.
                            const string str3 = "exec sp_configure 'show advanced options', 1 reconfigure  exec sp_configure N'awe enabled' exec sp_configure 'show advanced options', 0 reconfigure";

                            DataTable dt_3 = SqlHelper.ExecuteDataset(ConfigInfo.ConnectString, CommandType.Text, str3).Tables[0];

                            // At 4 or more, AWE should be on: a config_value of 1 passes, and
                            // anything else requests an automatic repair to 1.
                            if (iCPU >= 4)
                            {
                                if (dt_3 != null && dt_3.Rows.Count > 0)
                                {
                                    // The configured value is compared, not run_value, so a
                                    // setting that has been saved but is not yet active still
                                    // counts as on.
                                    if (dt_3.Rows[0]["config_value"].ToString() == "1")
                                    {
                                        //已经开启
                                        wkrs.IsSuccessful = true;
                                        wkrs.Message.Add(string.Format(ResManager.LoadKDString("SQL Server的操作系统架构为{0}，内存大小为{1}MB，已开启了AWE。", "013003051029", SubSystemType.Tools), pattern, memory));
                                        m_repairMode = enu_RepairMode.None;
                                    }
                                    else
                                    {
                                        wkrs.IsSuccessful = false;
                                        wkrs.Message.Add(string.Format(ResManager.LoadKDString("SQL Server的操作系统架构为{0}，内存大小为{1}MB，没有开启AWE，建议开启。", "013003051030", SubSystemType.Tools), pattern, memory));
                                        m_repairMode = enu_RepairMode.Auto;
                                        config_value = 1;
                                    }
                                }
                            }
                            else
                            {
                                // Below 4, AWE should be off: an enabled setting requests an
                                // automatic repair to 0, and a disabled one passes. If dt_3 has no
                                // rows in either branch, no message is added and IsSuccessful is
                                // not set.
                                if (dt_3 != null && dt_3.Rows.Count > 0)
                                {
                                    if (dt_3.Rows[0]["config_value"].ToString() == "1")
                                    {
                                        wkrs.Message.Add(string.Format("SQL Server的操作系统架构为{0}，内存大小为{1}MB，已开启AWE，建议不需要开启AWE。", pattern, memory));
                                        m_repairMode = enu_RepairMode.Auto;
                                        config_value = 0;
                                        wkrs.IsSuccessful = false;
                                    }
                                    else
                                    {
                                        wkrs.Message.Add(string.Format(ResManager.LoadKDString("SQL Server的操作系统架构为{0}，内存大小为{1}MB，不需要开启AWE。", "013003051031", SubSystemType.Tools), pattern, memory));
                                        m_repairMode = enu_RepairMode.None;
                                        wkrs.IsSuccessful = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            wkrs.Message.Add(string.Format("SQL Server的操作系统架构为{0}，SQL Server版本为{1}，已不存在AWE功能。", pattern, version));
                            m_repairMode = enu_RepairMode.None;
                            wkrs.IsSuccessful = true;
                        }
                    }
                    else
                    {
                        wkrs.Message.Add(string.Format("SQL Server的操作系统架构为{0}，不需要开启AWE。", pattern));
                        m_repairMode = enu_RepairMode.None;
                        wkrs.IsSuccessful = true;
                    }
                }
                else
                {
                    wkrs.Message.Add("获取master数据库失败,请检查是否连接成功。");
                    wkrs.IsSuccessful = false;
                    m_repairMode = enu_RepairMode.Manual;
                }
                // Set only when the try block completes; the catch sets it false, and the early
                // connection-failure return leaves it unset.
                wkrs.WorkStatus = true;

            }
            catch (System.Exception exp)
            {
                wkrs.Message.Add(ResManager.LoadKDString("检测SQL Server的AWE失败。", "013003051032", SubSystemType.Tools));
                wkrs.ErrorMessage = exp.Message + "(请参照常见问题：数据库-->AWE检测异常要求锁定内存页特权)";
                wkrs.WorkStatus = false;
                wkrs.IsSuccessful = false;
                m_repairMode = enu_RepairMode.Manual;
            }

            return wkrs;
        }

        #region 执行待修复的检测项
        public override WorkResult Repair(string sName)
        {
            WorkResult wkrs = new WorkResult();
            try
            {
                // {0} is filled from config_value. Advanced options must be shown before 'awe
                // enabled' can be changed, and the final reconfigure applies the change after the
                // options are hidden again.
                const string str1 = @"exec sp_configure 'show advanced options', 1 
                                                        reconfigure
                                                        exec sp_configure N'awe enabled', {0}
                                                        exec sp_configure 'show advanced options', 0
                                                        reconfigure";

                string str = string.Format(str1, config_value);
                SqlHelper.ExecuteNonQuery(ConfigInfo.ConnectString, CommandType.Text, str);

                wkrs.Message.Add(ResManager.LoadKDString("SQL Server已成功开启了AWE，需要重启SQL Server的服务才能生效。", "013003051033", SubSystemType.Tools));
                wkrs.WorkStatus = true;
                wkrs.IsSuccessful = true;
            }
            catch (System.Exception exp)
            {
                wkrs.Message.Add(ResManager.LoadKDString("开启SQL Server的AWE失败。", "013003051034", SubSystemType.Tools));
                wkrs.ErrorMessage = exp.Message;
                wkrs.WorkStatus = false;
                wkrs.IsSuccessful = false;
            }
            return wkrs;
        }
        #endregion
    }
}
