/*
 * Checks and repairs hosts file entries that map server machine names to addresses. Check reads
 * the file's lines through SystemInfoHelper. When the AppServer class is requested it looks for
 * the database and web server entries, and otherwise for the middle-tier server's entry. It sets
 * m_repairMode so that only a missing database entry asks for automatic repair. Repair resolves
 * the same addresses and hands each address and name to write2Hosts, which appends a line only
 * when an identical one is absent.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Management;

using System.Text;
using System.IO;
namespace K3CloudAssistant.Common
{
    /// <summary>
    /// 检查环境安装检测器 HOSTS文件
    /// </summary>
    public class HostsEnvDetector : AbstractEnvDetector
    {
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            // Runs after base.setDefaultVal, so this image key replaces any default the base
            // assigned.
            this.sImg = "LocalPolicy";
        }

        private bool CheckIPAndMachineName(List<string> fileRomte, string ip)
        {
            bool res = false;
            foreach (string sline in fileRomte)
            {
                if (sline.IndexOf(ip) >= 0)
                {
                    res = true;
                    break;
                }
            }
            return res;
        }
        public override WorkResult Check(List<EnvDetectorClass> deteClass)
        {
            WorkResult res = new WorkResult();
            try
            {
                var fileRomte = SystemInfoHelper.GetFileRomte(SystemInfoHelper.GetHostsFilePath("", K3CloudAssistant.Common.DetectorClass.Local), K3CloudAssistant.Common.DetectorClass.Local);
                if (deteClass.Contains(EnvDetectorClass.AppServer))
                {
                    // Element 1 of the returned value is what gets searched for here and later
                    // written as the address.
                    var dbip = SystemInfoHelper.GetHostNameAndIp(K3CloudAssistant.Common.ConfigVar.m_DBMachineName)[1];
                    var webip = SystemInfoHelper.GetHostNameAndIp(K3CloudAssistant.Common.ConfigVar.m_WebMachineName)[1];
                    // The database entry is the only required one. If it is absent, the method
                    // returns at once with Auto repair mode and skips the web check.
                    if (this.CheckIPAndMachineName(fileRomte, dbip))
                    {
                        res.Message.Add("应用服务器Hosts文件已增加数据库服务器IP与机器名。");
                        res.IsSuccessful = true;
                        this.m_repairMode = K3CloudAssistant.Common.EnuEnvRepairMode.None;
                    }
                    else
                    {
                        res.Message.Add("应用服务器Hosts文件未增加数据库服务器IP与机器名。");
                        res.IsSuccessful = false;
                        this.m_repairMode = K3CloudAssistant.Common.EnuEnvRepairMode.Auto;
                        res.WorkStatus = true;
                        return res;
                    }
                    if (this.CheckIPAndMachineName(fileRomte, webip))
                    {
                        res.Message.Add("应用服务器Hosts文件已增加Web服务器IP与机器名。");
                        res.IsSuccessful = true;
                        this.m_repairMode = K3CloudAssistant.Common.EnuEnvRepairMode.None;
                    }
                    else
                    {
                        // A missing web server entry is only reported; the result stays successful
                        // and no repair is requested.
                        res.Message.Add("应用服务器Hosts文件未增加Web服务器IP与机器名。");
                        res.IsSuccessful = true;
                        this.m_repairMode = K3CloudAssistant.Common.EnuEnvRepairMode.None;
                    }
                    res.WorkStatus = true;
                }
                else
                {
                    var midip = SystemInfoHelper.GetHostNameAndIp(K3CloudAssistant.Common.ConfigVar.m_AppServerIp)[1];
                    if (this.CheckIPAndMachineName(fileRomte, midip))
                    {
                        res.Message.Add("Hosts文件已增加中间层服务器IP与机器名。");
                        res.IsSuccessful = true;
                        this.m_repairMode = K3CloudAssistant.Common.EnuEnvRepairMode.None;
                    }
                    else
                    {
                        res.Message.Add("Hosts文件未增加中间层服务器IP与机器名。");
                        // Outside the AppServer class, a missing middle-tier entry is likewise
                        // reported but not treated as a failure.
                        res.IsSuccessful = true;
                        this.m_repairMode = K3CloudAssistant.Common.EnuEnvRepairMode.None;
                    }
                    res.WorkStatus = true;
                }
            }
            catch (Exception ex)
            {
                res.WorkStatus = false;
                res.ErrorMessage = ex.Message;
                res.Message.Add("Hosts配置检测失败。");
                res.IsSuccessful = false;
                // A failed read sets Auto so that a repair can still be attempted.
                this.m_repairMode = K3CloudAssistant.Common.EnuEnvRepairMode.Auto;
                LogHelper.Error("HostsEnvDetector->Check", ex);
            }
            return res;
        }

        public override WorkResult Repair(List<EnvDetectorClass> deteClass)
        {
            WorkResult res = new WorkResult();
            try
            {
                if (deteClass.Contains(EnvDetectorClass.AppServer))
                {
                    var dbip = SystemInfoHelper.GetHostNameAndIp(K3CloudAssistant.Common.ConfigVar.m_DBMachineName)[1];
                    var webip = SystemInfoHelper.GetHostNameAndIp(K3CloudAssistant.Common.ConfigVar.m_WebMachineName)[1];
                    // The database entry is written before the web entry. If resolving or writing
                    // either one throws, the catch reports the whole repair as failed, even if the
                    // first line was already written.
                    write2Hosts(dbip, K3CloudAssistant.Common.ConfigVar.m_DBMachineName);
                    write2Hosts(webip, K3CloudAssistant.Common.ConfigVar.m_WebMachineName);
                }
                else
                {
                    var midip = SystemInfoHelper.GetHostNameAndIp(K3CloudAssistant.Common.ConfigVar.m_AppServerIp)[1];
                    write2Hosts(midip, K3CloudAssistant.Common.ConfigVar.m_AppServerIp);
                }
                res.IsSuccessful = true;
                res.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("HostsEnvDetector->Repair:", ex);
                res.Message.Clear();
                res.IsSuccessful = false;
                res.WorkStatus = false;
                res.ErrorMessage = "Hosts配置修复失败:" + ex;
            }
            return res;
        }

        private void write2Hosts(string sIpAddr, string sMachineName)
        {
            // The path is built from the system directory rather than through the
            // SystemInfoHelper.GetHostsFilePath call that Check uses.
            string hostpath = System.Environment.SystemDirectory + "\\drivers\\etc\\hosts";
            string data = sIpAddr + " " + sMachineName;
            //不存在创建文件
            if (!File.Exists(hostpath))
            {
                // A newly created file gets a blank line and then the entry in UTF-8. The scan
                // below then finds that entry, so it is not appended a second time.
                StreamWriter writer0 = new StreamWriter(hostpath, false, Encoding.UTF8);
                writer0.WriteLine();
                writer0.WriteLine(data);
                writer0.Close();
                writer0.Dispose();
            }
            StreamReader reader = new StreamReader(hostpath);
            bool isFind = false;
            while (!reader.EndOfStream)
            {
                string line = reader.ReadLine();
                if (line.IndexOf("#") != 0 && line == (data))
                {
                    isFind = true;
                    break;
                }
            }
            reader.Close();
            reader.Dispose();
            if (!isFind)
            {
                // Appends with the writer's default encoding. The blank line comes first so the
                // entry starts on its own line even if the file lacks a trailing newline.
                StreamWriter w = new StreamWriter(hostpath, true);
                w.WriteLine();
                w.WriteLine(data);
                w.Close();
                w.Dispose();
            }
        }
    }
}
