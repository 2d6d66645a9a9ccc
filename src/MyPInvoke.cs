/*
 * Interop definitions for Win32 structures and flags. AceFlags holds the NTFS ACE inheritance bits
 * and can be combined. SYSTEM_INFO uses sequential layout so its fields line up with the native
 * structure filled by GetSystemInfo.
 */
using System;
using System.Runtime.InteropServices;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// NTFS文件系统权限AceFlags
    /// </summary>
    [Flags]
    public enum AceFlags : uint
    {
        ContainerInheritAce = 2,
        InheritedAce = 16,
        InheritOnlyAce = 8,
        /// <summary>
        /// NonInheritAce is zero, so it cannot be detected by masking; it means no inheritance bit
        /// is set at all.
        /// </summary>
        NonInheritAce = 0,
        NoPropagateInheritAce = 4,
        ObjectInheritAce = 1,
    }

    /// <summary>
    /// 系统信息
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SYSTEM_INFO
    {
        internal short wProcessorArchitecture;
        internal short wReserved;
        internal int dwPageSize;
        internal IntPtr lpMinimumApplicationAddress;
        internal IntPtr lpMaximumApplicationAddress;
        internal IntPtr dwActiveProcessorMask;
        internal int dwNumberOfProcessors;
        internal int dwProcessorType;
        internal int dwAllocationGranularity;
        internal short wProcessorLevel;
        internal short wProcessorRevision;
    }
}
