/*
 * Detects packet loss to the application server by pinging it three times. When the App
 * configuration is the local host, Check skips the pings and reports success. Otherwise the three
 * replies decide: all succeeded means no loss, some succeeded means loss, and none succeeded means
 * the host is unreachable or misconfigured. GetNetworkPackageStatus sends one ping with a fixed
 * payload, a 120 ms timeout and the don't-fragment flag. Repair returns null.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Text;

namespace K3CloudAssistant.Common.CheckPlugIn.SystemCheck
{
    public class NetworkPackageDetector : AbstractDetector
    {
        /// <summary>
        /// 检测
        /// </summary>
        /// <param name="deteClass">检测类型</param>
        /// <param name="sName"></param>
        /// <returns>返回一个结果集</returns>
        public override WorkResult Check(List<DetectorClass> deteClass, string sName)
        {
            WorkResult Wr = new WorkResult();
            DetectorClass dc = DetectorClass.Local;
            if (deteClass.Count > 0)
            {
                dc = deteClass[0];
                if (ConfigInfo.GetOptionConfig(dc).IsLocalHost)
                {
                    dc = DetectorClass.Local;
                }
            }
            try
            {
                // The pings target the App configuration's machine name, whatever deteClass named.
                OptionConfig op = ConfigInfo.GetOptionConfig(DetectorClass.App);
                if (op.IsLocalHost)
                {
                    Wr.Message.Add(ResManager.LoadKDString("网络正常，未发生网络丢包现象。", "013002051513", SubSystemType.Tools));
                    m_repairMode = enu_RepairMode.None;
                    Wr.IsSuccessful = true;
                    return Wr;
                }
                PingReply pingReply = GetNetworkPackageStatus(op.MachineName);// 发送并接受数据包，注意别超时
                PingReply pingReply2 = GetNetworkPackageStatus(op.MachineName);
                PingReply pingReply3 = GetNetworkPackageStatus(op.MachineName);
                // For example, replies of Success, TimedOut, Success skip this branch and match
                // the next one, which reports packet loss.
                if (pingReply.Status == IPStatus.Success && pingReply2.Status == IPStatus.Success && pingReply3.Status == IPStatus.Success) // 没有发生丢包
                {
                    Wr.Message.Add(ResManager.LoadKDString("网络正常，未发生网络丢包现象。", "013002051513", SubSystemType.Tools));
                    m_repairMode = enu_RepairMode.None;
                    Wr.IsSuccessful = true;
                }
                else if (pingReply.Status == IPStatus.Success || pingReply2.Status == IPStatus.Success || pingReply3.Status == IPStatus.Success) // 发生丢包
                {
                    Wr.Message.Add(ResManager.LoadKDString("网络异常，已发生网络丢包现象，请检查。", "013002051514", SubSystemType.Tools));
                    m_repairMode = enu_RepairMode.Manual;
                    Wr.IsSuccessful = false;
                }
                else
                {
                    Wr.Message.Add(ResManager.LoadKDString("检测网络丢包失败，请确认目标机器是否正常或者设置是否正确。", "013002051515", SubSystemType.Tools));
                    m_repairMode = enu_RepairMode.Manual;
                    Wr.IsSuccessful = false;

                }
                Wr.WorkStatus = true;
            }
            catch (Exception ex)
            {
                // Exceptions raised while sending a ping land here, with WorkStatus false.
                Wr.Message.Add(ResManager.LoadKDString("检测网络丢包失败。", "013002051516", SubSystemType.Tools));
                Wr.ErrorMessage = ex.Message;
                Wr.WorkStatus = false;
                Wr.IsSuccessful = false;
            }
            return Wr;
        }

        public static PingReply GetNetworkPackageStatus(string hostName)
        {
            Ping ping1 = new Ping();

            // The timeout is given to Ping.Send in milliseconds.
            int timeout = 120; // 超时值
            string strData = "Welcome to China! Welcome to China!"; // 要发送的数据
            byte[] buf = Encoding.ASCII.GetBytes(strData); // 字符串转成byte数组
            // A TTL of 64 with don't-fragment set makes a packet larger than the path MTU fail
            // instead of being split.
            PingOptions ops = new PingOptions(64, true);  // 发送选项
            return ping1.Send(hostName, timeout, buf, ops);
        }

        public override WorkResult Repair(string sName)
        {
            return null;
        }
    }
}
