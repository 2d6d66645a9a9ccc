/*
 * Finds IIS metabase entries through ADSI DirectoryEntry paths, on the local machine or on a
 * remote one described by ConfigInfo.GetOptionConfig for the given DetectorClass. It also reads
 * the installed IIS version from the registry, and reads one ASP setting through
 * Microsoft.Web.Administration. Remote lookups attach that option's user name and password to the
 * entry, while local ones run with the caller's own credentials. The app pool and site lookups
 * force binding inside a try block and return null when binding fails.
 */
using System;
using System.DirectoryServices;
using Microsoft.Win32;
using Microsoft.Web.Administration;
using System.Windows.Forms;

namespace K3CloudAssistant.Common
{
    public class IISHelper
    {
        public static PropertyCollection GetIISInfo(string iisPath)
        {
            DirectoryEntry de = new DirectoryEntry(iisPath);
            if (de != null)
            {
                return de.Properties;
            }

            return null;
        }

        /// 获取IIS的根文件
        public static DirectoryEntry GetIISRootFolder(DetectorClass deteClass = DetectorClass.Local)
        {
            if (deteClass == DetectorClass.Local)
            {
                // The entry is only constructed here; it binds to IIS when a member such as Name
                // or Children is first used.
                return new DirectoryEntry(string.Format("IIS://localhost/W3SVC"));
            }
            OptionConfig op = ConfigInfo.GetOptionConfig(deteClass);

            return new DirectoryEntry(string.Format("IIS://{0}/W3SVC", op.MachineName)) { Username = op.UserName, Password = op.Password };
        }

        /// 获取IIS应用程序池
        public static DirectoryEntry GetIISWebAppPools(string appPoolName, DetectorClass deteClass = DetectorClass.Local)
        {
            DirectoryEntry de = null;
            DirectoryEntry entry = null;
            if (deteClass == DetectorClass.Local)
            {
                de = new DirectoryEntry(string.Format("IIS://LOCALHOST/W3SVC/AppPools"));
            }
            else
            {
                OptionConfig op = ConfigInfo.GetOptionConfig(deteClass);
                de = new DirectoryEntry(string.Format("IIS://{0}/W3SVC/AppPools", op.MachineName)) { Username = op.UserName, Password = op.Password };
            }
            try
            {
                // Reading Name forces the DirectoryEntry to bind, so an unreachable machine, bad
                // credentials or a missing AppPools node throw here and are caught, which returns
                // null.
                var tmp = de.Name;
                if (de != null)
                {
                    foreach (DirectoryEntry entryApp in de.Children)
                    {
                        var tmpp = entryApp.Properties;
                        // Pool names are compared ordinally and case-sensitively, and the first
                        // match is returned; when nothing matches, null is returned.
                        if (entryApp.Name.Equals(appPoolName))
                        {
                            return entryApp;
                        }
                    }
                }
                return entry;
            }
            catch
            {
                entry = null;
            }
            return entry;
        }

        /// 获取IIS站点
        public static DirectoryEntry GetIISWebSite(string webSiteName, DetectorClass deteClass = DetectorClass.Local)
        {
            DirectoryEntry de = null;
            if (deteClass == DetectorClass.Local)
            {
                // Looks only under ROOT of site number 1, so an application in any other site is
                // not found.
                de = new DirectoryEntry(string.Format("IIS://localhost/W3SVC/1/ROOT/{0}", webSiteName));
            }
            else
            {
                OptionConfig op = ConfigInfo.GetOptionConfig(deteClass);
                de = new DirectoryEntry(string.Format("IIS://{0}/W3SVC/1/ROOT/{1}", op.MachineName, webSiteName)) { Username = op.UserName, Password = op.Password };
            }
            try
            {
                // Binding test as in GetIISWebAppPools: a path that does not exist makes this
                // throw, and the method then returns null.
                var tmp = de.Name;
            }
            catch
            {
                de = null;
            }
            return de;
        }

        /// 判断是否安装IIS
        public static bool IsIISInstalled(DetectorClass deteClass = DetectorClass.Local)
        {
            bool result = false;
            string version = "";
            if (deteClass == DetectorClass.Local)
            {
                version = (RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine, "SOFTWARE\\Microsoft\\InetStp", "VersionString")).ToString();
            }
            else
            {
                version = (RegistryHelper.GetRemoteRegistryValue(RegistryHive.LocalMachine, "SOFTWARE\\Microsoft\\InetStp", "VersionString", RegistryValueKind.String, deteClass)).ToString();
            }
            // IIS counts as installed when InetStp has a non-empty VersionString value.
            if (version.Length > 0)
            {
                result = true;
            }
            return result;
        }

        /// 获取IIS版本
        public static string ISSVersion(DetectorClass deteClass = DetectorClass.Local)
        {
            string version = "";
            if (deteClass == DetectorClass.Local)
            {
                version = (RegistryHelper.GetLocalRegistryValue(Registry.LocalMachine, "SOFTWARE\\Microsoft\\InetStp", "VersionString")).ToString();
            }
            else
            {
                version = (RegistryHelper.GetRemoteRegistryValue(RegistryHive.LocalMachine, "SOFTWARE\\Microsoft\\InetStp", "VersionString", RegistryValueKind.String, deteClass)).ToString();
            }
            return version;

        }

        /// 获取IIS父路径的限制
        public static bool GetIISRestrict()
        {
            // Opens the local applicationHost.config through ServerManager and reads
            // enableParentPaths for the Default Web Site location. The result is true when parent
            // paths are enabled, and the server manager is disposed on return.
            using (var serverManager = new ServerManager())
            {
                var appHostConfig = serverManager.GetApplicationHostConfiguration();
                var aspSection = appHostConfig.GetSection("system.webServer/asp", "Default Web Site");
                var enableParentPaths = aspSection.GetAttribute("enableParentPaths").Value;
                bool enableParent = Convert.ToBoolean(enableParentPaths);
                return enableParent;
            }
        }

        
    }
}
