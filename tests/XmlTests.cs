/*
 * Tests xmlFileFunc, which works on Config.xml and on daily log files in the application base
 * directory. Setting an existing property replaces its value instead of adding a second property
 * element, and an unknown property reads as an empty string.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using K3CloudAssistant.Common;
using Xunit;

namespace K3CloudAssistant.Common.Tests
{
    public class XmlTests
    {
        private static readonly string sDir = AppDomain.CurrentDomain.BaseDirectory;

        [Fact]
        public void SetNodeValueAddsThenUpdatesThePropertyGetNodeValueReads()
        {
            // Resets the file to an empty root, so no properties from earlier runs remain.
            File.WriteAllText(Path.Combine(sDir, "Config.xml"), "<root></root>");
            var tXml = new xmlFileFunc();
            tXml.setNodeValue("Server", "srv1");
            Assert.Equal("srv1", tXml.getNodeValue("Server"));
            tXml.setNodeValue("Server", "srv2");
            Assert.Equal("srv2", tXml.getNodeValue("Server"));
            Assert.Equal("", tXml.getNodeValue("Missing"));
            Assert.Single(XDocument.Load(Path.Combine(sDir, "Config.xml")).Root.Elements("property"));
        }

        [Fact]
        public void LogLineAppendsToTodaysLogFile()
        {
            new xmlFileFunc().logLine("日志一行");
            // The log file name is log followed by today's date as yyyy-MM-dd, and the file is
            // read with Encoding.Default so the non-ASCII line compares equal.
            string sLog = Path.Combine(sDir, "log" + DateTime.Today.ToString("yyyy-MM-dd") + ".log");
            // The text follows a closing bracket, so each entry has a bracketed prefix before the
            // message.
            Assert.Contains("]日志一行", File.ReadAllText(sLog, Encoding.Default));
        }
    }
}
