/*
 * Reports the maximum memory the connected SQL Server can use, based on its ProductVersion and
 * Edition properties; Repair returns null. Check uses the first four characters of the version to
 * pick the release. It then chooses one of two localized templates: msg1 for editions whose limit
 * depends on the operating system, and msg2 with a fixed GB figure. Only a SQL Server 2000 edition
 * without enterprise in its name makes the check fail. Every other combination, recognized or not,
 * leaves IsSuccessful true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
namespace K3CloudAssistant.Common.CheckPlugIn.DataBaseCheck
{
    /// <summary>
    /// 检测数据库可支持的内存情况。
    /// </summary>
    public class SupportMemoryDetector : AbstractDetector
    {
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult result = new WorkResult();

            try
            {
                // The early return on a failed connection leaves WorkStatus at the WorkResult
                // default.
                if (!ConfigInfo.CanConnectToDataBase)
                {
                    result.Message.Add("检测数据库可支持的内存情况失败。");
                    result.Message.Add(ResManager.LoadKDString("数据库连接失败，请检查数据库设置是否正确。", "013003050888", SubSystemType.Tools));
                    m_repairMode = enu_RepairMode.Manual;
                    result.IsSuccessful = false;
                    return result;
                }

                // Success is assumed up front, and only the 2000 non-enterprise branch clears it.
                result.IsSuccessful = true;

                string strSql = @"select serverproperty(N'ProductVersion') as ProductVersion, serverproperty(N'Edition') as Edition";

                string msg1 = ResManager.LoadKDString("SQL Server的版本为 {0}，可支持的最大内存依赖于操作系统。", "013003051532", SubSystemType.Tools);
                string msg2 = ResManager.LoadKDString("SQL Server的版本为 {0}，可支持的最大内存为{1}GB。", "013003051533", SubSystemType.Tools);

                DataTable dt = SqlHelper.ExecuteDataset(ConfigInfo.ConnectString, CommandType.Text, strSql).Tables[0];

                if (dt != null && dt.Rows.Count > 0)
                {
                    // Four characters are enough to separate the releases: 8.00.2039 gives 8.00,
                    // 10.50.1600.1 gives 10.5 and 11.0.2100.60 gives 11.0. A version shorter than
                    // four characters makes Substring throw into the catch block.
                    string version = dt.Rows[0]["ProductVersion"].ToString().Substring(0, 4);
                    string edition = dt.Rows[0]["Edition"].ToString();

                    string strSqlVersion = "";

                    switch (version)
                    {
                        case "8.00":
                            {
                                // For 2000 only, the edition is matched with Contains, so any text
                                // containing enterprise counts.
                                if (edition.ToLower().Contains("enterprise"))
                                {
                                    result.Message.Add(string.Format(msg1, "2000 " + edition));
                                }
                                else
                                {
                                    result.IsSuccessful = false;
                                    result.Message.Add(string.Format(ResManager.LoadKDString("SQL Server的版本为2000 {0}，如果需要支持超过2GB内存,请安装企业版。", "013003051534", SubSystemType.Tools), edition));
                                }
                            }
                            break;
                        case "9.00":
                        case "10.0":
                        case "10.5":
                        case "11.0":
                            // This inner switch turns the four-character key into the release
                            // label used in the messages. The 2005 and 2008 labels end with a
                            // space, so their text has two spaces before the edition.
                            switch (version)
                            {
                                case "9.00":
                                    {
                                        strSqlVersion = "2005 ";
                                        break;
                                    }
                                case "10.0":
                                    {
                                        strSqlVersion = "2008 ";
                                        break;
                                    }
                                case "10.5":
                                    {
                                        strSqlVersion = "2008 R2";    
                                        break;
                                    }
                                case "11.0":
                                    {
                                        strSqlVersion = "2012";
                                        break;
                                    }
                            }
                            // Editions are matched against the whole lowercased Edition text. A
                            // value with anything appended matches no case, so no message is added
                            // and IsSuccessful stays true.
                            switch (edition.ToLower())
                            {
                                case "enterprise edition":
                                    {
                                        result.Message.Add(string.Format(msg1, strSqlVersion + " " + edition));
                                        break;
                                    }
                                case "standard edition":
                                case "developer edition":
                                case "web edition":
                                    {
                                        // For 11.0, these editions get msg2 with 64 GB; older
                                        // releases get msg1.
                                        if (version == "11.0")
                                        {
                                            result.Message.Add(string.Format(msg2, strSqlVersion + " " + edition, 64));
                                        }
                                        else
                                        {
                                            result.Message.Add(string.Format(msg1, strSqlVersion + " " + edition));
                                        }
                                        break;
                                    }
                                case "workgroup edition":
                                    {
                                        // Workgroup is reported as 3 GB, and the two Express
                                        // variants below as 1 GB, for every release in this group.
                                        result.Message.Add(string.Format(msg2, strSqlVersion + " " + edition, 3));
                                        break;
                                    }
                                case "express edition":
                                case "express with tools edition":
                                    {
                                        result.Message.Add(string.Format(msg2, strSqlVersion + " " + edition, 1));
                                        break;
                                    }
                            }
                            break;
                    }
                }

                // Repair mode is None on every path without an exception, including the failing
                // 2000 case.
                m_repairMode = enu_RepairMode.None;

                result.WorkStatus = true;

            }
            catch (Exception ex)
            {
                result.Message.Add(ResManager.LoadKDString("检测SQL Server可支持的内存情况异常。", "013003051535", SubSystemType.Tools));
                result.ErrorMessage = ex.Message;
                result.IsSuccessful = false;
                result.WorkStatus = false;
                result.IsSuccessful = false;
            }

            return result;
        }

        public override WorkResult Repair(string sName)
        {
            return null;
        }
    }
}
