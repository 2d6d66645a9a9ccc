/*
 * Gathers facts about Windows: whether the OS is 64-bit, the system drive root, the console output
 * of a cmd.exe command, a local IPv4 address and the MAC address for an IP. It also drives another
 * program's windows through user32 calls. The window methods follow one pattern: find the
 * top-level window by title, then find a child control by class, and by index or caption. They
 * poll every 100 ms until the control is found or the timeout passes, then send WM_SETTEXT or
 * BM_CLICK to it. SetWndValue and ClickWndButton look up the top-level window themselves; the
 * ByParent variants take a handle the caller already holds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// Windows系统帮助类：系统位数、命令行、网络地址，以及安装程序窗体的自动操作
    /// </summary>
    public class WindowsHelper
    {
        public enum WindowsBits
        {
            OS32Bits,
            OS64Bits
        }

        /// <summary>
        /// These are the standard user32 message ids: WM_SETTEXT replaces a window's text, and
        /// BM_CLICK makes a button behave as if clicked.
        /// </summary>
        private const int WM_SETTEXT = 0x000C;
        private const int BM_CLICK = 0x00F5;

        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        private static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, string lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// SendARP takes IPv4 addresses as the int of their network-order bytes. It fills pMacAddr
        /// and sets PhyAddrLen to the number of bytes written.
        /// </summary>
        [DllImport("iphlpapi.dll")]
        private static extern int SendARP(int DestIP, int SrcIP, byte[] pMacAddr, ref int PhyAddrLen);

        /// <summary>
        /// 操作系统位数。PROCESSOR_ARCHITEW6432 只在64位系统上的32位进程中存在
        /// </summary>
        public static WindowsBits GetWindowsBits()
        {
            string sArch = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")
                ?? Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE") ?? "";
            // Values such as AMD64 end in 64. When neither variable exists, the empty string gives
            // OS32Bits.
            return sArch.EndsWith("64") ? WindowsBits.OS64Bits : WindowsBits.OS32Bits;
        }

        /// <summary>
        /// 系统盘根目录，如 C:\
        /// </summary>
        public static string GetSystemDriver()
        {
            // If SystemDrive is unset, null concatenates as empty, so the result is just a
            // backslash.
            return Environment.GetEnvironmentVariable("SystemDrive") + "\\";
        }

        /// <summary>
        /// 通过命令解释器执行命令行，返回控制台输出
        /// </summary>
        public static string RunCmd(string sCmd)
        {
            using (Process p = new Process())
            {
                p.StartInfo.FileName = "cmd.exe";
                p.StartInfo.Arguments = "/c \"" + sCmd + "\"";
                p.StartInfo.UseShellExecute = false;
                // Only standard output is redirected, so error text written to standard error is
                // not part of the returned string.
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                // Reading to the end before WaitForExit keeps the child from blocking on a full
                // output pipe while this thread waits for it to exit.
                string sOutput = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return sOutput;
            }
        }

        /// <summary>
        /// 本机第一个可用网卡的IPv4地址
        /// </summary>
        public static string GetIPAddress()
        {
            // Takes the first IPv4 unicast address of any interface that is up and not loopback,
            // in the order the OS lists interfaces. When there is none, the result is an empty
            // string.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(a => a.Address.ToString()).FirstOrDefault() ?? "";
        }

        /// <summary>
        /// 取得IP对应的MAC地址：本机地址取自网卡，其他地址通过ARP查询
        /// </summary>
        public static string GetMacBySendARP(string sIp)
        {
            IPAddress ip = IPAddress.Parse(sIp);
            // A local address is matched to its own interface. The physical address of that
            // interface is then formatted as dash-separated hex, such as 00-1A-2B-3C-4D-5E.
            NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => n.GetIPProperties().UnicastAddresses.Any(a => a.Address.Equals(ip)));
            if (nic != null)
            {
                return BitConverter.ToString(nic.GetPhysicalAddress().GetAddressBytes());
            }
            byte[] bMac = new byte[6];
            int iLen = bMac.Length;
            // GetAddressBytes gives network order, and BitConverter packs those bytes as they lie
            // in memory, which is the int layout SendARP takes. The output below is cut to the
            // length SendARP leaves in iLen.
            SendARP(BitConverter.ToInt32(ip.GetAddressBytes(), 0), 0, bMac, ref iLen);
            return BitConverter.ToString(bMac, 0, iLen);
        }

        #region 窗体操作
        /// <summary>
        /// 查找窗体
        /// </summary>
        public static IntPtr SearchWindows(IntPtr ipParent, IntPtr ipChildAfter, string sClassName, string sTitle)
        {
            return FindWindowEx(ipParent, ipChildAfter, sClassName, sTitle);
        }

        /// <summary>
        /// 枚举父窗体下指定类名的全部子窗体，顺序即窗体的Z序
        /// </summary>
        public static List<IntPtr> EnumAllWindows(IntPtr ipParent, string sClassName)
        {
            List<IntPtr> lWnds = new List<IntPtr>();
            // The callback runs synchronously for every descendant, not only direct children, and
            // keeps the handles whose class name matches exactly. It always returns true, so the
            // enumeration never stops early.
            EnumChildWindows(ipParent, (hWnd, lParam) =>
            {
                StringBuilder sb = new StringBuilder(256);
                GetClassName(hWnd, sb, sb.Capacity);
                if (sb.ToString() == sClassName)
                {
                    lWnds.Add(hWnd);
                }
                return true;
            }, IntPtr.Zero);
            return lWnds;
        }

        /// <summary>
        /// 给标题为sTitle的窗体中第iIndex个sClassName控件赋值
        /// </summary>
        public static bool SetWndValue(string sTitle, string sValue, int iTimeOut, int iIndex, out IntPtr ipWnd, string sClassName = "ThunderRT6TextBox")
        {
            ipWnd = IntPtr.Zero;
            // Polls in 100 ms steps that count sleeps only. With iTimeOut 1000, iElapsed runs from
            // 0 to 1000, which is up to 11 tries and about 1.1 s of sleep. A negative iTimeOut
            // makes no try at all.
            for (int iElapsed = 0; ipWnd.Equals(IntPtr.Zero) && iElapsed <= iTimeOut; iElapsed += 100)
            {
                // The window is looked up again on every try, so a window that opens during the
                // wait is still found. iIndex is zero-based: index 1 needs at least two matching
                // controls.
                List<IntPtr> lWnds = EnumAllWindows(SearchWindows(IntPtr.Zero, IntPtr.Zero, null, sTitle), sClassName);
                if (lWnds.Count > iIndex)
                {
                    ipWnd = lWnds[iIndex];
                    break;
                }
                Thread.Sleep(100);
            }
            if (ipWnd.Equals(IntPtr.Zero))
            {
                return false;
            }
            SendMessage(ipWnd, WM_SETTEXT, IntPtr.Zero, sValue);
            return true;
        }

        /// <summary>
        /// 给父窗体下ipChildAfter之后的第一个sClassName控件赋值
        /// </summary>
        public static bool SetWndValueByParent(IntPtr ipParent, string sClassName, string sValue, int iTimeOut, IntPtr ipChildAfter, out IntPtr ipWnd)
        {
            ipWnd = IntPtr.Zero;
            // Passing a handle returned by an earlier call as ipChildAfter finds the next control
            // of that class. Passing IntPtr.Zero starts from the first child. FindWindowEx
            // searches direct children only.
            for (int iElapsed = 0; ipWnd.Equals(IntPtr.Zero) && iElapsed <= iTimeOut; iElapsed += 100)
            {
                ipWnd = FindWindowEx(ipParent, ipChildAfter, sClassName, null);
                if (ipWnd.Equals(IntPtr.Zero))
                {
                    Thread.Sleep(100);
                }
            }
            if (ipWnd.Equals(IntPtr.Zero))
            {
                return false;
            }
            SendMessage(ipWnd, WM_SETTEXT, IntPtr.Zero, sValue);
            return true;
        }

        /// <summary>
        /// 点击标题为sTitle的窗体中文字为sText的按钮，找不到时再重试iRetry次
        /// </summary>
        public static bool ClickWndButton(string sTitle, string sClassName, string sText, int iTimeOut, int iRetry)
        {
            // Makes iRetry + 1 attempts, each with its own full timeout. With iTimeOut 500 and
            // iRetry 2, that is 3 × 600 ms, about 1.8 s. The window is found once per attempt, so
            // a window that opens in the middle of an attempt is seen only on the next one.
            for (int i = 0; i <= iRetry; i++)
            {
                if (ClickWndButtonByParent(SearchWindows(IntPtr.Zero, IntPtr.Zero, null, sTitle), sClassName, sText, iTimeOut))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 点击父窗体下文字为sText的sClassName按钮
        /// </summary>
        public static bool ClickWndButtonByParent(IntPtr ipParent, string sClassName, string sText, int iTimeOut)
        {
            // The caption must match exactly and with case, so an accelerator caption such as &OK
            // must include the ampersand.
            for (int iElapsed = 0; iElapsed <= iTimeOut; iElapsed += 100)
            {
                // When no button matches, FirstOrDefault yields IntPtr.Zero, which the check below
                // relies on.
                IntPtr ipButton = EnumAllWindows(ipParent, sClassName).FirstOrDefault(hWnd =>
                {
                    StringBuilder sb = new StringBuilder(256);
                    GetWindowText(hWnd, sb, sb.Capacity);
                    return sb.ToString() == sText;
                });
                if (!ipButton.Equals(IntPtr.Zero))
                {
                    // SendMessage waits until the target has processed the click, so a click that
                    // opens a modal dialog can block here until that dialog closes.
                    SendMessage(ipButton, BM_CLICK, IntPtr.Zero, IntPtr.Zero);
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }
        #endregion
    }
}
