/*
 * Tests how the database detectors report when no connection is configured or the server can't be
 * reached, and how DataHelper and ConfigInfo build and split connection strings. The detectors
 * read the static ConfigInfo settings, so each test sets CanConnectToDataBase and the connection
 * string it needs before running a check.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using K3CloudAssistant.Common;
using K3CloudAssistant.Common.CheckPlugIn.DataBaseCheck;
using Xunit;

namespace K3CloudAssistant.Common.Tests
{
    public class DataBaseCheckTests
    {
        private static readonly List<DetectorClass> s_dataServer = new List<DetectorClass> { DetectorClass.DataServer };

        /// <summary>
        /// 本机一个无人监听的端口的连接字符串
        /// </summary>
        private static string ClosedPortConnectString()
        {
            // Port 0 lets the system pick a free port; stopping the listener right away leaves
            // that port closed, so a connection to it is refused.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int lPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return DataHelper.GetConnectionString(new Dictionary<string, object> { { "Server", "127.0.0.1," + lPort }, { "SSPI", false }, { "User", "sa" }, { "Pwd", "x" } });
        }

        [Fact]
        public void NoConnectionGivesTheConnectionFailedResult()
        {
            // With the flag off, the detector fails without trying to connect and asks for a
            // manual repair.
            ConfigInfo.CanConnectToDataBase = false;
            RecoveryDetector tRecovery = new RecoveryDetector();
            WorkResult tResult = tRecovery.Check(s_dataServer, "");
            Assert.False(tResult.IsSuccessful);
            Assert.Contains("数据库连接失败，请检查数据库设置是否正确。", tResult.Message);
            Assert.Equal(enu_RepairMode.Manual, tRecovery.RepairMode);

            // 版本检测的关口不同：检测项仍算完成
            tResult = new SqlserverVesionDetector().Check(s_dataServer, "");
            Assert.True(tResult.WorkStatus);
            Assert.False(tResult.IsSuccessful);
            Assert.Equal("数据库连接失败，未能获取安装Sql Server版本信息。", tResult.Message[0]);
        }

        [Fact]
        public void ClosedPortGivesTheDetectorsErrorResult()
        {
            ConfigInfo.CanConnectToDataBase = true;
            ConfigInfo.CurrentDb = "";
            // The built string ends with ';', as the first case in ConnectionStringAndStatus
            // shows, so the timeout can be appended directly; one second keeps the failing connect
            // short.
            ConfigInfo.ConnectString = ClosedPortConnectString() + "Connect Timeout=1;";
            WorkResult tResult = new RecoveryDetector().Check(s_dataServer, "");
            // Unlike the flag-off case, WorkStatus is false here, which marks that the check
            // itself hit an error; that error's text is kept in ErrorMessage.
            Assert.False(tResult.WorkStatus);
            Assert.False(tResult.IsSuccessful);
            Assert.Contains("检测数据库的故障还原模式失败。", tResult.Message);
            Assert.NotEqual("", tResult.ErrorMessage);
        }

        [Fact]
        public void ConnectionStringAndStatus()
        {
            // Integrated security takes the place of the user and password, and Initial Catalog
            // defaults to master when no Catalog is given.
            Assert.Equal("Data Source=srv;Initial Catalog=master;Integrated Security=SSPI;",
                DataHelper.GetConnectionString(new Dictionary<string, object> { { "Server", "srv" }, { "SSPI", true } }));
            Assert.Equal("Data Source=srv;Initial Catalog=db1;User Id=sa;Password=pw;",
                DataHelper.GetConnectionString(new Dictionary<string, object> { { "Server", "srv" }, { "SSPI", false }, { "Catalog", "db1" }, { "User", "sa" }, { "Pwd", "pw" } }));
            Assert.False(DataHelper.GetConnectStatus(ClosedPortConnectString()));
        }

        [Fact]
        public void ConvertNetConnectStringSplitsAccountAndMasterConnections()
        {
            string sCatalog = ConfigInfo.ConvertNetConnectString("UserName=sa;ConnectString={Persist Security Info=True;Provider=SQLOLEDB.1;User ID=sa;Password=pw;Data Source=srv;Initial Catalog=db1}");
            // The returned string points at the catalog named in the input, while
            // ConfigInfo.ConnectString gets the same account on master and CurrUser gets the
            // UserName value.
            Assert.Equal("Pooling=true;;User ID=sa;Password=pw;Server=srv;DataBase=db1", sCatalog);
            Assert.Equal("Pooling=true;;User ID=sa;Password=pw;Server=srv;DataBase=master", ConfigInfo.ConnectString);
            Assert.Equal("sa", ConfigInfo.CurrUser);
            Assert.Equal("db1", SqlHelper.CurrentDb(sCatalog));
        }
    }
}
