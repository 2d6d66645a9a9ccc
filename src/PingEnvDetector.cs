/*
 * Measures the network link to a remote server whose name is read from the registry, by sending
 * four pings in a row. An empty name is taken to mean this machine is that server, and the check
 * passes. Any lost reply, or any reply slower than 100 ms, fails the check. The message then gives
 * the loss rate and an average time. The detector is manual-only, and Repair returns null.
 */
using System;
using System.Collections.Generic;

using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.Globalization;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// Ping远程应用服务器环境修复类
    /// </summary>
    public class PingEnvDetector : AbstractEnvDetector
    {
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            sImg = "Network";
            m_repairMode = EnuEnvRepairMode.Manual;
            //手工修复时的描述
            sManualDesc = "与中间层网络连接很差，请手动修复！";

        }
        public override WorkResult Check(List<EnvDetectorClass> deteClass)
        {
            WorkResult rs = new WorkResult();
            //首次假设成功
            rs.IsSuccessful = true;
            try
            {
                // 获取中间层地址
                string appid = RegistryHelper.GetLocalRegistryValue(Registry.ClassesRoot, "AppID\\{89D4849F-B945-425A-A991-BC7CAA9236AF}", "RemoteServerName").ToString();
                if (appid.Equals(""))
                {
                    rs.IsSuccessful = true;
                    rs.Message.Add("无法获得中间层地址,预计本机为中间层！");
                }
                else
                {
                    // 创建Ping对象
                    Ping ping = new Ping();
                    //传输4个数据
                    int failCount = 0;
                    int oktime = 0;
                    long okallsendtime = 0;
                    // The pings run one after another. A host name that cannot be resolved makes
                    // Send throw, which ends in the catch.
                    for (int i = 0; i < 4; i++)
                    {
                        //ping返回信
                        PingReply tmpReply = ping.Send(appid);

                        if (tmpReply != null && tmpReply.Status == IPStatus.Success)
                        {
                            // Every successful reply adds its time to the sum, but oktime counts
                            // only replies slower than 100 ms.
                            okallsendtime = okallsendtime + tmpReply.RoundtripTime;
                            if (tmpReply.RoundtripTime > 100)
                            {
                                //ping通但网络延迟大,认为环境不正常,并发出警告
                                rs.IsSuccessful = false;
                                oktime++;
                            }

                        }
                        else
                        {
                            failCount++;
                            rs.IsSuccessful = false;
                        }
                    }
                    if (!rs.IsSuccessful)
                    {
                        //如果存在网络丢包
                        if (failCount != 0)
                        {
                            //计算失败率
                            string ss = Convert.ToString(failCount / 4.0f * 100, CultureInfo.InvariantCulture) + "%";
                            rs.Message.Add("与中间层连接丢包率为：" + ss);
                        }
                        if (oktime > 0)
                        {
                            //计算平均时间
                            float pingtime = okallsendtime / oktime;
                            rs.Message.Add("与中间层平均连接时间为: " + pingtime + "毫秒，比较缓慢！");
                        }

                    }
                    else
                    {

                        rs.Message.Add("与中间层网络连接正常！");
                    }
                }
                rs.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("PingEnvDetector->Check", ex);
                rs.Message.Clear();
                rs.IsSuccessful = false;
                rs.WorkStatus = false;
                rs.ErrorMessage = "检测hrmssystem组件发生错误:" + ex;
            }
            return rs;
        }
        public override WorkResult Repair(List<EnvDetectorClass> deteClass)
        {
            // There is no automated repair, so callers receive null instead of a WorkResult.
            return null;
        }
    }
}
