/*
 * Finds machines on the local private networks by running the bundled nbtscan.exe many times in
 * parallel and collecting the names it reports. ScanLan takes the IPv4 addresses from
 * GetLocalNetInfo and keeps the first two octets of each. It then queues 254 thread-pool jobs per
 * address, one for each third octet. Each UseScanTool job parses the tool's output into the shared
 * static mLanRet list under a lock. A static countdown counter and a ManualResetEvent let ScanLan
 * block until every queued job is done, so two scans must not overlap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Management;
using System.IO;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Linq;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// 网络扫描类
    /// </summary>
    public class CLanScanHelper
    {
        #region 内网判断
        /// <summary>
        /// 判断是否内网IP
        /// </summary>
        /// <param name="ipAddress">IP地址</param>
        /// <returns>判断结果</returns>
        public static bool IsInnerIp(string ipAddress)
        {
            long ipNum = GetIpNum(ipAddress);

            long aBegin = GetIpNum("10.0.0.0");
            long aEnd = GetIpNum("10.255.255.255");

            long bBegin = GetIpNum("172.16.0.0");
            long bEnd = GetIpNum("172.31.255.255");

            long cBegin = GetIpNum("192.168.0.0");
            long cEnd = GetIpNum("192.168.255.255");
            return IsInner(ipNum, aBegin, aEnd) || IsInner(ipNum, bBegin, bEnd) || IsInner(ipNum, cBegin, cEnd) || ipAddress.Equals("127.0.0.1");
        }

        /// <summary>
        /// IP地址转为数值
        /// </summary>
        /// <param name="ipAddress">IP地址</param>
        /// <returns>结果</returns>
        private static long GetIpNum(string ipAddress)
        {
            string[] ip = ipAddress.Split('.');
            long a = int.Parse(ip[0]);
            long b = int.Parse(ip[1]);
            long c = int.Parse(ip[2]);
            long d = int.Parse(ip[3]);

            long ipNum = a * 256 * 256 * 256 + b * 256 * 256 + c * 256 + d;
            return ipNum;
        }
        #endregion


        #region 字段
        /// <summary>
        /// 网络扫描结果
        /// </summary>
        public static List<LanInfoDetailModel> mLanRet = new List<LanInfoDetailModel>();
        /// <summary>
        /// Countdown of unfinished scan jobs. ScanLan resets it before queuing, and the initial 254
        /// equals one address's worth of jobs.
        /// </summary>
        private static int _numerOfThreadsNotYetCompleted = 254;
        /// <summary>
        /// Signalled by the job that brings the counter to zero. ScanLan replaces it with a fresh
        /// unsignalled event for each scan.
        /// </summary>
        private static ManualResetEvent _doneEvent = new ManualResetEvent(false);
        #endregion
             
       

        /// <summary>
        /// 是否在地址范围内
        /// </summary>
        /// <param name="userIp">ip地址</param>
        /// <param name="begin">起始值</param>
        /// <param name="end">结束值</param>
        /// <returns>判断结果</returns>
        private static bool IsInner(long userIp, long begin, long end)
        {
            return (userIp >= begin) && (userIp <= end);
        }

        /// <summary>
        /// 获取本地网路信息(IP/掩码),只获取已启用的有线和无线网卡的内网IPv4地址和掩码
        /// </summary>
        public static List<Hashtable> GetLocalNetInfo()
        {
            List<Hashtable> lstHt = new List<Hashtable>();
            try
            {
                //查询可用的网络接口
                NetworkInterface[] fNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

                // Keeps interfaces that are up, whose name lacks "VMware", and that are Ethernet
                // or Wi-Fi. From each it takes the IPv4 unicast addresses and stores address and
                // mask as text under FIPaddress and FIPv4mask. It then drops entries with an empty
                // value and keeps only private addresses as judged by IsInnerIp. An adapter with
                // several addresses yields several entries.
                lstHt.AddRange(from adapter in fNetworkInterfaces
                               where adapter.OperationalStatus == OperationalStatus.Up
                               where !adapter.Name.Contains("VMware")
                               where adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet
                               select adapter.GetIPProperties() into ipIp
                               from ss in ipIp.UnicastAddresses
                               where ss.Address.AddressFamily == AddressFamily.InterNetwork
                               select new Hashtable { { "FIPaddress", (ss.Address != null ? ss.Address.ToString() : "") }, { "FIPv4mask", (ss.IPv4Mask != null ? ss.IPv4Mask.ToString() : "") } } into htitem
                               where !string.IsNullOrEmpty(htitem["FIPaddress"].ToString()) && !string.IsNullOrEmpty(htitem["FIPv4mask"].ToString())
                               where IsInnerIp(htitem["FIPaddress"].ToString())
                               select htitem);
            }
            catch (Exception ex)
            {
                LogHelper.Error("CLanScanHelper->GetLocalNetInfo", ex);
                // Logged and rethrown, so callers still receive the original exception.
                throw;
            }
            return lstHt;
        }

        /// <summary>
        /// 扫描局域网
        /// </summary>
        /// <returns>扫描结果</returns>
        public static LanInfosModel ScanLan()
        {
            try
            {
                LogHelper.Debug("进入ScanLan");
                List<Hashtable> ipList;

                ipList = GetLocalNetInfo();
                mLanRet.Clear();
                // The counter must equal the number of jobs queued below, 254 per address;
                // otherwise the wait never ends or ends early. With no addresses it is zero and
                // the wait is skipped.
                _numerOfThreadsNotYetCompleted = ipList.Count * 254;     
                _doneEvent = new ManualResetEvent(false);

                foreach (Hashtable ht in ipList)
                {
                    string[] ipArray = ht["FIPaddress"].ToString().Split(new char[] { '.' });
                    string sScanIp = ipArray[0] + "." + ipArray[1] + ".";
                    //开始扫描某个网段
                    for (int i = 1; i < 255; i++)
                    {
                        CLanScanHelper.ScanParm parm = new ScanParm(sScanIp, i);
                        ThreadPool.QueueUserWorkItem(new WaitCallback(UseScanTool), parm);
                    }
                }
                if (ipList.Count > 0)
                {
                    // Blocks the calling thread until the last job signals.
                    _doneEvent.WaitOne();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("CLanScanHelper->ScanLan", ex);
                throw;
            }

            LogHelper.Debug("结束ScanLan数量为：" + mLanRet.Count);
            return new LanInfosModel(mLanRet);
        }

        /// <summary>
        /// 线程实际执行方法
        /// </summary>
        /// <param name="obj">扫描参数</param>
        public static void UseScanTool(Object obj)
        {
            try
            {
                ScanParm parm = (ScanParm)obj;
                String sOrgIp = parm.FOrgIp;
                int ip = parm.FNet;
                Process proc = new Process();
                proc.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + "nbtscan.exe";
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.Arguments = sOrgIp + ip + ".1/24";
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.RedirectStandardError = true;
                proc.Start();                
                StreamReader reader = new StreamReader(proc.StandardOutput.BaseStream, proc.StandardOutput.CurrentEncoding);

                string line = "";
                while ((line = reader.ReadLine()) != null)
                {
                    // Only result lines begin with the scanned prefix. Hosts reported with no name
                    // are skipped.
                    if (line.StartsWith(sOrgIp) && !line.Contains("-no name-"))
                    {

                        string patten = @"[\s]+";
                        string replacement = " ";
                        Regex rgx = new Regex(patten);
                        // Collapsing whitespace runs to one space lets a plain split give the
                        // columns. array[0] is the IP, and array[1] must contain a backslash,
                        // whose right-hand part becomes the name. A column without a backslash
                        // throws, and the catch below ends this job's reading of the output.
                        string ss = rgx.Replace(line, replacement);
                        string[] array = ss.Split(' ');

                        LanInfoDetailModel lanInfos = new LanInfoDetailModel(array[0], array[1].Split(new char[] { '\\' })[1]);

                        // Many pool threads add at once, so every write to the shared list goes
                        // through this lock.
                        lock (mLanRet)
                        {
                            mLanRet.Add(lanInfos);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("CLanScanHelper->UseScanTool", ex);

            }
            finally
            {
                // Runs whether the job succeeded or failed, so a failing job still counts down and
                // cannot leave ScanLan waiting. Interlocked keeps the decrement atomic across
                // threads.
                if (Interlocked.Decrement(ref _numerOfThreadsNotYetCompleted) == 0)
                {
                    _doneEvent.Set();                  
                }
            }
        }

        /// <summary>
        /// 扫描传递参数
        /// </summary>
        public class ScanParm
        {
            /// <summary>
            /// Holds the two-octet prefix with its trailing dot and the third octet (1 to 254) for
            /// one job.
            /// </summary>
            public ScanParm(string sOrgIp, int i)
            {
                FOrgIp = sOrgIp;
                FNet = i;
            }
            public string FOrgIp { get; set; }
            public int FNet { get; set; }
        }
    }
}
