/*
 * Reads and writes name/value property elements in Config.xml under Application.StartupPath, and
 * appends timestamped lines to daily log files. getNodeValue and setNodeValue reload the file on
 * every call and report failures through MsgBoxFunc.ShowMsgBoxError instead of throwing.
 * setNodeValue saves the whole document after each change.
 */
namespace K3CloudAssistant.Common
{
    using System;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;
    

    /// <summary>
    /// xmlFile函数
    /// </summary>
    public class xmlFileFunc
    {

        /// <summary>
        /// 构造函数
        /// </summary>
        public xmlFileFunc() { }

        /// <summary>
        /// 读取节点数据
        /// </summary>
        /// <param name="name">String类型，节点名称</param>
        /// <returns></returns>
        public string getNodeValue(string name)
        {
            // Stays empty when no property has the given name, when the file cannot be loaded or
            // when the matching element has no value attribute.
            string strReturn = "";

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(Application.StartupPath + "\\Config.xml");
                // name is placed inside a single-quoted XPath predicate, so a name containing an
                // apostrophe gives an invalid expression and ends in the catch.
                XmlNode node = doc.SelectSingleNode("//property[@name='" + name + "']");

                if (node != null)
                {
                    strReturn = node.Attributes["value"].Value;
                }
            }
            catch (Exception ex)
            {
                //使用自定义的弹框
                MsgBoxFunc.ShowMsgBoxError("读取节点[" + name + "]失败" + "\n" + ex.ToString(), "");
            }

            return strReturn;

        }



        /// <summary>
        /// 保存节点数据
        /// </summary>
        /// <param name="name">String类型，节点名称</param>
        /// <param name="nodeValue">String类型，节点值</param>
        public void setNodeValue(string name, string nodeValue)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(Application.StartupPath + "\\Config.xml");

                XmlElement element;
                // Updates the value attribute of the first matching property in place. Otherwise
                // it appends a new property element to a document element that must be named
                // "root"; if it is not, node is null and the append fails into the catch.
                XmlNode node = doc.SelectSingleNode("//property[@name='" + name + "']");

                if (node != null)
                {
                    element = (XmlElement)node;
                    element.SetAttribute("value", nodeValue);
                }
                else
                {
                    node = doc.SelectSingleNode("root");
                    element = doc.CreateElement("property");
                    element.SetAttribute("name", name);
                    element.SetAttribute("value", nodeValue);
                    node.AppendChild(element);
                }

                // Rewrites the file at the same path it was loaded from.
                doc.Save(Application.StartupPath + "\\Config.xml");
            }
            catch (Exception ex)
            {
                //使用自定义的弹框
                MsgBoxFunc.ShowMsgBoxError("保存节点[" + name + "]失败" + "\n" + ex.ToString(), "");
            }

        }


        /// <summary>
        /// 获取节点
        /// </summary>
        /// <param name="doc">xml文档</param>
        /// <param name="XPath">XPath表达式</param>

        public XmlNodeList GetXmlNode(XmlDocument doc, string XPath)
        {
            // Thin wrapper over XmlDocument.SelectNodes using the caller's document and
            // expression.
            return doc.SelectNodes(XPath);
        }


        /// <summary>
        /// 在日志中写入一行信息
        /// </summary>
        /// <param name="text"></param>
        public void logLine(string text)
        {
            try
            {
                // Appends to "log" plus the current date plus ".log" in the startup folder, using
                // the system default encoding. DateTime.Today in the name starts a new file each
                // day, and a failure is written instead to an "Err" file for the same day.
                StreamWriter st = new StreamWriter(Application.StartupPath + "\\log" + System.DateTime.Today.ToString("yyyy-MM-dd") + ".log", true, Encoding.Default);
                st.WriteLine("[" + System.DateTime.Now.ToString() + "]" + text);
                st.Close();
            }
            catch (Exception ex)
            {
                StreamWriter st = new StreamWriter(Application.StartupPath + "\\Err" + System.DateTime.Today.ToString("yyyy-MM-dd") + ".log", true);
                st.WriteLine("[" + System.DateTime.Now.ToString() + "]" + ex.ToString());
            }
        }

        /// <summary>
        /// 在日志中写入内容
        /// </summary>
        /// <param name="text"></param>
        public static void logText(string text)
        {
            // Unlike logLine, this uses a relative path with no extension, so the file is created
            // in the current working directory, and exceptions propagate to the caller.
            StreamWriter st = new StreamWriter("log" + System.DateTime.Today.ToString("yyyy-MM-dd"), true);
            st.WriteLine("[" + System.DateTime.Now.ToString() + "]" + text);
            st.Close();
        }
    }
}
