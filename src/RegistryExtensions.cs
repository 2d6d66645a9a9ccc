/*
 * Opens a registry root in the 32-bit or 64-bit view chosen by RegistryHiveType.
 */
using Microsoft.Win32;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// 按32位或64位视图打开注册表根键
    /// </summary>
    public static class RegistryExtensions
    {
        public enum RegistryHiveType
        {
            X86,
            X64
        }

        public static RegistryKey OpenBaseKey(RegistryHive hKey, RegistryHiveType type)
        {
            // On 32-bit Windows a request for the 64-bit view returns the 32-bit view.
            return RegistryKey.OpenBaseKey(hKey, type == RegistryHiveType.X64 ? RegistryView.Registry64 : RegistryView.Registry32);
        }
    }
}
