/*
 * Loads check definitions and resource settings from XML files under the application's XML folder
 * and lists configuration section names by prefix. LoadAllCheckList adds to a check-list table one
 * index-check row per large user table in the database. It works on a copy of the passed table, so
 * the caller's table is left as it was.
 */
namespace K3CloudAssistant.Common
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;

    public class XMLHelper
    {
        public static DataTable LoadAllCheckList(DataTable dt, int iIndex)
        {
            DataTable dataTable = dt.Copy();
            try
            {
                // Adds a non-null boolean FDBIndex column defaulting to false, so existing rows
                // read false and the generated rows can be marked true.
                if (!dataTable.Columns.Contains("FDBIndex"))
                {
                    DataColumn column = new DataColumn();
                    column.AllowDBNull = false;
                    column.ColumnName = "FDBIndex";
                    column.DataType = Type.GetType("System.Boolean");
                    column.DefaultValue = false;
                    dataTable.Columns.Add(column);
                }
                // Only iIndex 0 or 2 queries the database; any other value returns the copy with
                // just the column ensured.
                if ((iIndex == 0) || (iIndex == 2))
                {
                    StringBuilder builder = new StringBuilder();
                    // Selects at most 100 user tables (type 'u') with their row counts from
                    // sysindexes entries 0 (heap) or 1 (clustered index), largest first, through
                    // ConfigInfo.ConnDBCatalogString.
                    builder.AppendFormat(" SELECT top {0} a.name as FName, b.rows as FRows FROM sysobjects AS a INNER JOIN sysindexes AS b ON a.id = b.id ", 100);
                    builder.AppendFormat(" WHERE (a.type = 'u') AND (b.indid IN (0, 1)) ORDER BY b.rows DESC", new object[0]);
                    DataTable table2 = SqlHelper.ExecuteDataset(ConfigInfo.ConnDBCatalogString, CommandType.Text, builder.ToString()).Tables[0];
                    // Scanning backwards, removes at most one existing row whose FGroupName is the
                    // index group name, then stops.
                    for (int i = dataTable.Rows.Count - 1; i >= 0; i--)
                    {
                        DataRow row2 = dataTable.Rows[i];
                        if (row2["FGroupName"].ToString().Equals("索引碎片"))
                        {
                            dataTable.Rows.Remove(row2);
                            break;
                        }
                    }
                    if ((table2 != null) && (table2.Rows.Count > 0))
                    {
                        // Each table becomes one row, and FID is 600 plus its position; the
                        // third-largest table gets 602. The table name fills FDesc and the dbcc
                        // dbreindex hint. The table must already have every column set here apart
                        // from FDBIndex, or the assignment throws into the catch.
                        for (int j = 0; j < table2.Rows.Count; j++)
                        {
                            DataRow row3 = dataTable.NewRow();
                            row3["FHigherID"] = 2;
                            row3["FParentID"] = 6;
                            row3["FID"] = 600 + j;
                            row3["FHigherName"] = "数据库检测";
                            row3["FGroupName"] = "索引碎片";
                            row3["FDBIndex"] = true;
                            row3["FDesc"] = string.Format("{0}", table2.Rows[j]["FName"]);
                            row3["FRepairAdvise"] = "自动修复";
                            row3["FDealAdvise"] = string.Format("索引扫描密度低于80%则建议重建索引，可通过一键修复或者在SQL Server Management Studio 中是手工执行dbcc dbreindex('{0}')", table2.Rows[j]["FName"]);
                            row3["FValue"] = false;
                            row3["Grade"] = 0.2;
                            row3["FComName"] = "K3SystemGuard";
                            row3["FClassName"] = "K3SystemGuard.CheckPlugIn.DBIndexCheck.DBIndexDetector";
                            row3["FCheckFunction"] = "";
                            dataTable.Rows.Add(row3);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception is shown in a message box, and the copy is still returned with
                // whatever changes were made before it.
                MessageBox.Show(exception.Message);
            }
            return dataTable;
        }

        /// <summary>
        /// Reads XML\CheckList.xml under Application.StartupPath into a DataSet and returns its
        /// first table. Nothing is caught, so a missing or invalid file throws to the caller.
        /// </summary>
        public static DataTable LoadCheckXML()
        {
            string sFile = Application.StartupPath + @"\XML\CheckList.xml";
            DataSet ds = new DataSet();
            ds.ReadXml(sFile);
            return ds.Tables[0];
        }

        /// <summary>
        /// Opens the executable's configuration, keeps declared sections and compares the first
        /// three characters of each name with sFilter; for example, "abcXyz" matches "abc".
        /// </summary>
        public static List<string> LoadConfigSections(string sFilter)
        {
            //列出config文件中指定某些前缀类型的节
            return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None)
                .Sections
                .Cast<ConfigurationSection>()
                .Where(s => s.SectionInformation.IsDeclared)
                .Select(i => i.SectionInformation.SectionName)
                .Where(s => s.Substring(0, 3) == sFilter)
                .ToList();
        }

        /// <summary>
        /// Same pattern as LoadCheckXML for XML\ResConfig.xml: the first table is returned and
        /// errors propagate.
        /// </summary>
        public static DataTable LoadResConfXML()
        {
            string sFile = Application.StartupPath + @"\XML\ResConfig.xml";
            DataSet ds = new DataSet();
            ds.ReadXml(sFile);
            return ds.Tables[0];
        }
    }
}
