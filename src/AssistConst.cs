/*
 * Shared constants for the assistant: the Windows autorun registry key path and the value name
 * under it, the resource folder beside the executable, and lists of Windows edition names that
 * callers compare against to decide which features to allow.
 */
using System;
using System.Collections.Generic;

namespace K3CloudAssistant.Common
{
    public class AssistConst
    {
        /// <summary>
        /// Programs named by values under this Run key are started by Windows at logon. The path
        /// has no hive, so the caller chooses the user or machine root.
        /// </summary>
        public static readonly string StartupKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";

        public static readonly string StartupValue = "K3CloudAssistant";

        public static readonly string sResPath = AppDomain.CurrentDomain.BaseDirectory + "WISE_RES";

        /// <summary>
        /// 功能全部支持的操作系统
        /// </summary>
        public static readonly List<string> passWin = new List<string>()
        {
            "Windows Server 2008 R2", 
            "Windows Server 2012 R2",
            "Windows 7",
            "Windows 10",
            "Windows XP",
            "Windows Server 2016"
        };

        /// <summary>
        /// 所有功能都不支持的操作系统
        /// </summary>
        public static readonly List<string> banAllWin = new List<string>()
        {
            "Windows XP",
        };

        /// <summary>
        /// 无法使用智能任务V1.0的操作系统
        /// </summary>
        public static readonly List<string> taskV1Win = new List<string>()
        {
            "Windows XP",
            "Windows Server 2003",
        };
    }
}
