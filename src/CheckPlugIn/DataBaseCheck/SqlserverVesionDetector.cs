/*
 * Reads the SQL Server product version from the configured database and reports it with a release
 * name such as 2005 or 2008 R2. There is nothing to repair, so Repair returns null. The release
 * name comes from the number before the first dot of serverproperty('productversion'), with 10.50
 * told apart from other 10.x versions. A failed connection gives IsSuccessful false with manual
 * repair, while any readable version, known or not, counts as success.
 */
using System;
using System.Collections.Generic;
using System.Data;


namespace K3CloudAssistant.Common.CheckPlugIn.DataBaseCheck
{
    /// <summary>
    /// 数据库服务器是否安装了SQLServer（不检测SQLServer版本是否支持）及具体版本。
    /// </summary>
    public class SqlserverVesionDetector :AbstractDetector
    {
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult result = new WorkResult();
            if (deteClass.Count > 0)
            {
                ///数据库服务器计算机
                DetectorClass dbClass = deteClass[0];
            }

            try
            {
                if (!ConfigInfo.CanConnectToDataBase)
                {
                    result.Message.Add("数据库连接失败，未能获取安装Sql Server版本信息。");
                    result.Message.Add("Sql Server信息检测正常。");
                    result.IsSuccessful = false;
                    m_repairMode = enu_RepairMode.Manual;
                    result.WorkStatus = true;
                    return result;
                }

                string completeMessageFormat = "{0}机器上安装Sql Server版本为{1}({2})";
                string incompleteMessageFormat = "{0}机器上未安装Sql Server";
                string[] strArr = new string[] { "数据库服务器"};

                string strSql = "select serverproperty('productversion') as version";
                // Takes the version column of the first row. An empty string is reported as SQL
                // Server not installed, but the check still passes.
                string ver = SqlHelper.ExecuteDataset(ConfigInfo.ConnectString, CommandType.Text, strSql).Tables[0].Rows[0]["version"].ToString();
                if (string.IsNullOrEmpty(ver))
                {
                    result.Message.Add(string.Format(incompleteMessageFormat, strArr[0]));
                }
                else
                {
                    string version = "";
                    // The major number is the text before the first dot: 10.50.1600.1 gives 10,
                    // and StartsWith("10.50") then picks 2008 R2. A version without a dot makes
                    // Substring throw, which the catch block reports.
                    int verInt= Convert.ToInt32(ver.Substring(0, ver.IndexOf(".")));
                    switch (verInt)
                    {
                        case 9:
                            version = "2005";
                            break;
                        case 10:
                            if (ver.StartsWith("10.50"))
                            {
                                version = "2008 R2";
                            }
                            else
                            {
                                version = "2008";
                            }
                            break;
                        // Majors below 9 map to 2000 and 11 maps to 2012. Anything else, such as
                        // 12, gets the unknown-version text.
                        default:
                            if (verInt < 9)
                            {
                                version = "2000";
                            }
                            else if (verInt == 11)
                            {
                                version = "2012";
                            }
                            else
                            {
                                version = "版本未知";
                            }
                            break;
                    }
                    // The message carries the machine label, the raw version and the release name
                    // in parentheses; for example, 11.0.2100.60 is shown followed by (2012).
                    result.Message.Add(string.Format(completeMessageFormat, strArr[0], ver, version));

                }

                result.Message.Add("Sql Server信息检测正常。");
                result.IsSuccessful = true;
                m_repairMode = enu_RepairMode.None;

                result.WorkStatus = true;
            }
            catch (Exception ex)
            {
                result.WorkStatus = false;
                result.IsSuccessful = false;
                result.ErrorMessage = ex.Message;
                result.Message.Add("Sql Server信息检测失败。");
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
