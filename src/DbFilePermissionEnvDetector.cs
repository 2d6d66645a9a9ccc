/*
 * Applies the NETWORK SERVICE full-control check and repair to the DBFILE folder of the installed
 * product, changing only the path and the icon.
 */
using Microsoft.Win32;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// 数据库文件目录(产品目录下的DBFILE)权限检测，检测与修复同ASP.NET临时目录
    /// </summary>
    public class DbFilePermissionEnvDetector : AspNetPermissionEnvDetector
    {
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            sImg = "SQL";
        }

        /// <summary>
        /// 产品路径先取32位注册表，再取64位
        /// </summary>
        protected override string GetDirPath()
        {
            // Appending "" turns a missing value into an empty string, so the native key is tried
            // next.
            string sPath = RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine, @"SOFTWARE\Wow6432Node\KINGDEE\KDPRODUCT", "Path") + "";
            if (string.IsNullOrEmpty(sPath))
            {
                sPath = RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine, @"SOFTWARE\KINGDEE\KDPRODUCT", "Path") + "";
            }
            // No separator is added, so a Path of D:\App\ gives D:\App\DBFILE; an empty result is
            // reported by the base Check as a missing directory.
            return string.IsNullOrEmpty(sPath) ? "" : sPath + "DBFILE";
        }
    }
}
