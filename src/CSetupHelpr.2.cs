/*
 * Finds the product GUID for an installation. GetK3Guid pulls the GUID out of a version's
 * Uninstall.iss template. GetUninstallK3Version tries each version that has a template until the
 * uninstall registry holds a key named after its GUID.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace K3CloudAssistant.Common
{
    public partial class CSetupHelpr
    {
        /// <summary>
        /// 版本安装所用的产品GUID，取自该版本模板 CONFIG\template\&lt;版本&gt;\Uninstall.iss
        /// </summary>
        /// <param name="version">EnumK3Version 的数值</param>
        public static string GetK3Guid(string version)
        {
            // The number is cast to EnumK3Version, so a defined value names its folder by the
            // member name, while an undefined value gives the number itself; Value is empty when
            // the file holds no braced 36-character GUID.
            string sIss = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + @"CONFIG\template\" + (EnumK3Version)Convert.ToInt32(version) + @"\Uninstall.iss");
            return Regex.Match(sIss, @"\{[0-9A-Fa-f-]{36}\}").Value;
        }

        /// <summary>
        /// 已安装产品的GUID：有模板的各版本中，在卸载注册表项下存在的那个；未安装时为空串
        /// </summary>
        public static string GetUninstallK3Version()
        {
            // On 64-bit Windows the Wow6432Node uninstall key, where 32-bit programs register, is
            // searched instead of the native one.
            string sUninstall = WindowsHelper.GetWindowsBits() == WindowsHelper.WindowsBits.OS64Bits
                ? @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\"
                : @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
            // Versions are tried in the enum's declaration order, and the first one found
            // installed wins.
            foreach (EnumK3Version version in Enum.GetValues(typeof(EnumK3Version)))
            {
                if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"CONFIG\template\" + version + @"\Uninstall.iss"))
                {
                    continue;
                }
                string sGuid = GetK3Guid(Convert.ToInt32(version).ToString());
                if (RegistryHelper.IsItemExist(Registry.LocalMachine, sUninstall + sGuid))
                {
                    return sGuid;
                }
            }
            return "";
        }
    }
}
