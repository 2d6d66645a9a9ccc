/*
 * Checks and enables the Windows optional features that IIS hosting needs, then registers ASP.NET
 * with IIS. The constructor builds four feature-name lists, and both Check and SetupIIS pick one
 * by the string returned from CCommonHelper.GetWinVersionStr. Three version names are matched
 * explicitly and any other value uses the Windows 7 list. Check runs dism, keeps only the rows in
 * the enabled state, and reports every expected name not found in that text. Repair does not
 * consult Check: it enables the chosen list in one dism call and then runs aspnet_regiis -i for
 * .NET 2.0 and 4.0.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Diagnostics;
using WindowsFirewallHelper;
using System.Linq;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// Each instance carries its own copies of the feature lists, so callers can replace a public
    /// list before Check or Repair to change what is verified and enabled.
    /// </summary>
    public class IISEnableEnvDetector : AbstractEnvDetector
    {
        /// <summary>
        /// Used when the version string is exactly "Windows Server 2008 R2". It equals the Windows
        /// 7 list plus the three FTP entries.
        /// </summary>
        public string[] featureNames;
        /// <summary>
        /// Fallback list for any version string the switch statements do not name exactly,
        /// including unrecognised ones.
        /// </summary>
        public string[] featureNames4Win7;
        /// <summary>
        /// Used for "Windows Server 2012 R2". It adds the ASP.NET 4.5 related features on top of
        /// the older IIS set.
        /// </summary>
        public string[] featureNames4Win2012R2;
        /// <summary>
        /// Used for "Windows 10". It is the 2012 R2 list with IIS-CertProvider, IIS-WebSockets and
        /// IIS-ApplicationInit appended.
        /// </summary>
        public string[] featureNames4Win10;
        /// <summary>
        /// The base defaults run first, then the image key is set so this value wins.
        /// </summary>
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            this.sImg = "iis";
        }

        /// <summary>
        /// Only fills the four lists; no system query happens until Check or Repair is called.
        /// </summary>
        public IISEnableEnvDetector()
        {
            this.featureNames = new string[]
            {
                    "IIS-ApplicationDevelopment",
                    "IIS-ASP",
                    "IIS-ASPNET",
                    "IIS-BasicAuthentication",
                    "IIS-CGI",
                    "IIS-ClientCertificateMappingAuthentication",
                    "IIS-CommonHttpFeatures",
                    "IIS-CustomLogging",
                    "IIS-DefaultDocument",
                    "IIS-DigestAuthentication",
                    "IIS-DirectoryBrowsing",
                    "IIS-FTPExtensibility",
                    "IIS-FTPServer",
                    "IIS-FTPSvc",
                    "IIS-HealthAndDiagnostics",
                    "IIS-HostableWebCore",
                    "IIS-HttpCompressionDynamic",
                    "IIS-HttpCompressionStatic",
                    "IIS-HttpErrors",
                    "IIS-HttpLogging",
                    "IIS-HttpRedirect",
                    "IIS-HttpTracing",
                    "IIS-IIS6ManagementCompatibility",
                    "IIS-IISCertificateMappingAuthentication",
                    "IIS-IPSecurity",
                    "IIS-ISAPIExtensions",
                    "IIS-ISAPIFilter",
                    "IIS-LegacyScripts",
                    "IIS-LegacySnapIn",
                    "IIS-LoggingLibraries",
                    "IIS-ManagementConsole",
                    "IIS-ManagementScriptingTools",
                    "IIS-ManagementService",
                    "IIS-Metabase",
                    "IIS-NetFxExtensibility",
                    "IIS-ODBCLogging",
                    "IIS-Performance",
                    "IIS-RequestFiltering",
                    "IIS-RequestMonitor",
                    "IIS-Security",
                    "IIS-ServerSideIncludes",
                    "IIS-StaticContent",
                    "IIS-URLAuthorization",
                    "IIS-WebDAV",
                    "IIS-WebServer",
                    "IIS-WebServerManagementTools",
                    "IIS-WebServerRole",
                    "IIS-WindowsAuthentication",
                    "IIS-WMICompatibility",
                    "WAS-ConfigurationAPI",
                    "WAS-NetFxEnvironment",
                    "WAS-ProcessModel",
                    "WAS-WindowsActivationService"
            };
            this.featureNames4Win7 = new string[]
            {
                    "IIS-ApplicationDevelopment",
                    "IIS-ASP",
                    "IIS-ASPNET",
                    "IIS-BasicAuthentication",
                    "IIS-CGI",
                    "IIS-ClientCertificateMappingAuthentication",
                    "IIS-CommonHttpFeatures",
                    "IIS-CustomLogging",
                    "IIS-DefaultDocument",
                    "IIS-DigestAuthentication",
                    "IIS-DirectoryBrowsing",
                    "IIS-HealthAndDiagnostics",
                    "IIS-HostableWebCore",
                    "IIS-HttpCompressionDynamic",
                    "IIS-HttpCompressionStatic",
                    "IIS-HttpErrors",
                    "IIS-HttpLogging",
                    "IIS-HttpRedirect",
                    "IIS-HttpTracing",
                    "IIS-IIS6ManagementCompatibility",
                    "IIS-IISCertificateMappingAuthentication",
                    "IIS-IPSecurity",
                    "IIS-ISAPIExtensions",
                    "IIS-ISAPIFilter",
                    "IIS-LegacyScripts",
                    "IIS-LegacySnapIn",
                    "IIS-LoggingLibraries",
                    "IIS-ManagementConsole",
                    "IIS-ManagementScriptingTools",
                    "IIS-ManagementService",
                    "IIS-Metabase",
                    "IIS-NetFxExtensibility",
                    "IIS-ODBCLogging",
                    "IIS-Performance",
                    "IIS-RequestFiltering",
                    "IIS-RequestMonitor",
                    "IIS-Security",
                    "IIS-ServerSideIncludes",
                    "IIS-StaticContent",
                    "IIS-URLAuthorization",
                    "IIS-WebDAV",
                    "IIS-WebServer",
                    "IIS-WebServerManagementTools",
                    "IIS-WebServerRole",
                    "IIS-WindowsAuthentication",
                    "IIS-WMICompatibility",
                    "WAS-ConfigurationAPI",
                    "WAS-NetFxEnvironment",
                    "WAS-ProcessModel",
                    "WAS-WindowsActivationService"
            };

            // Begins with the web server role and core server features before the application
            // development and ASP.NET 4.5 items. Since SetupIIS passes the names in array order,
            // this order is the order on the dism command line.
            featureNames4Win2012R2 = new string[]
            {
            "IIS-WebServerRole",
            "IIS-WebServer",
            "IIS-ApplicationDevelopment",
            "IIS-ISAPIExtensions",
            "IIS-ASP",
            "NetFx4Extended-ASPNET45",
            "IIS-NetFxExtensibility45",
            "IIS-ISAPIFilter",
            "IIS-ASPNET45",
            "IIS-NetFxExtensibility",
            "IIS-ASPNET",
            "IIS-BasicAuthentication",
            "IIS-CGI",
            "IIS-ClientCertificateMappingAuthentication",
            "IIS-CommonHttpFeatures",
            "IIS-CustomLogging",
            "IIS-DefaultDocument",
            "IIS-DigestAuthentication",
            "IIS-DirectoryBrowsing",
            "IIS-FTPServer",
            "IIS-FTPSvc",
            "IIS-FTPExtensibility",
            "IIS-HealthAndDiagnostics",
            "IIS-HostableWebCore",
            "IIS-HttpCompressionDynamic",
            "IIS-HttpCompressionStatic",
            "IIS-HttpErrors",
            "IIS-HttpLogging",
            "IIS-HttpRedirect",
            "IIS-HttpTracing",
            "IIS-IIS6ManagementCompatibility",
            "IIS-IISCertificateMappingAuthentication",
            "IIS-IPSecurity",
            "IIS-ISAPIExtensions",
            "IIS-ISAPIFilter",
            "IIS-WMICompatibility",
            "IIS-LegacyScripts",
            "IIS-LegacySnapIn",
            "IIS-LoggingLibraries",
            "IIS-ManagementConsole",
            "IIS-ManagementScriptingTools",
            "IIS-ManagementService",
            "IIS-Metabase",
            "IIS-NetFxExtensibility",
            "IIS-ODBCLogging",
            "IIS-Performance",
            "IIS-RequestFiltering",
            "IIS-RequestMonitor",
            "IIS-Security",
            "IIS-ServerSideIncludes",
            "IIS-StaticContent",
            "IIS-URLAuthorization",
            "IIS-WebDAV",
            "IIS-WebServerManagementTools",
            "IIS-WindowsAuthentication",
            "IIS-WMICompatibility",
            "WAS-WindowsActivationService",
            "WAS-ConfigurationAPI",
            "WAS-NetFxEnvironment",
            "WAS-ProcessModel",
            "WAS-WindowsActivationService"
            };

            // Identical to the 2012 R2 list except for the three features at the end, so any edit
            // to one list probably needs the same edit in the other.
            featureNames4Win10 = new string[]
            {
            "IIS-WebServerRole",
            "IIS-WebServer",
            "IIS-ApplicationDevelopment",
            "IIS-ISAPIExtensions",
            "IIS-ASP",
            "NetFx4Extended-ASPNET45",
            "IIS-NetFxExtensibility45",
            "IIS-ISAPIFilter",
            "IIS-ASPNET45",
            "IIS-NetFxExtensibility",
            "IIS-ASPNET",
            "IIS-BasicAuthentication",
            "IIS-CGI",
            "IIS-ClientCertificateMappingAuthentication",
            "IIS-CommonHttpFeatures",
            "IIS-CustomLogging",
            "IIS-DefaultDocument",
            "IIS-DigestAuthentication",
            "IIS-DirectoryBrowsing",
            "IIS-FTPServer",
            "IIS-FTPSvc",
            "IIS-FTPExtensibility",
            "IIS-HealthAndDiagnostics",
            "IIS-HostableWebCore",
            "IIS-HttpCompressionDynamic",
            "IIS-HttpCompressionStatic",
            "IIS-HttpErrors",
            "IIS-HttpLogging",
            "IIS-HttpRedirect",
            "IIS-HttpTracing",
            "IIS-IIS6ManagementCompatibility",
            "IIS-IISCertificateMappingAuthentication",
            "IIS-IPSecurity",
            "IIS-ISAPIExtensions",
            "IIS-ISAPIFilter",
            "IIS-WMICompatibility",
            "IIS-LegacyScripts",
            "IIS-LegacySnapIn",
            "IIS-LoggingLibraries",
            "IIS-ManagementConsole",
            "IIS-ManagementScriptingTools",
            "IIS-ManagementService",
            "IIS-Metabase",
            "IIS-NetFxExtensibility",
            "IIS-ODBCLogging",
            "IIS-Performance",
            "IIS-RequestFiltering",
            "IIS-RequestMonitor",
            "IIS-Security",
            "IIS-ServerSideIncludes",
            "IIS-StaticContent",
            "IIS-URLAuthorization",
            "IIS-WebDAV",
            "IIS-WebServerManagementTools",
            "IIS-WindowsAuthentication",
            "IIS-WMICompatibility",
            "WAS-WindowsActivationService",
            "WAS-ConfigurationAPI",
            "WAS-NetFxEnvironment",
            "WAS-ProcessModel",
            "WAS-WindowsActivationService",
            "IIS-CertProvider",
            "IIS-WebSockets",
            "IIS-ApplicationInit"
            };
        }
        /// <summary>
        /// Returns IsSuccessful false with one message per expected feature name not found among
        /// the enabled rows. WorkStatus true means dism ran and the comparison finished.
        /// </summary>
        public override WorkResult Check(List<EnvDetectorClass> deteClass)
        {
            WorkResult ret = new WorkResult();

            try
            {
                ret.IsSuccessful = true;
                LogHelper.Debug("进入IIS功能！");

                // dism prints a table of every feature with its state, and find keeps only the
                // lines containing the enabled-state text. That filter text matches the state
                // column of Chinese-language dism output, so the remaining text lists only enabled
                // features on a system with that display language.
                string sRet = WindowsHelper.RunCmd("dism /Online /Get-Features /Format:Table | Find \"已启用\"");
                string[] features ;
                // The same version string drives list selection here and in SetupIIS, so the names
                // checked are the same names that Repair enables.
                string curWinVer = CCommonHelper.GetWinVersionStr();
                switch(curWinVer)
                {
                    case "Windows Server 2008 R2":
                        features = this.featureNames;
                        break;
                    case "Windows Server 2012 R2":
                        features = this.featureNames4Win2012R2;
                        break;
                    case "Windows 10":
                        features = this.featureNames4Win10;
                        break;
                    default:
                        features = this.featureNames4Win7;
                        break;
                }
                // Presence is a case-sensitive substring search over the whole filtered output,
                // not a per-row comparison.
                foreach(var feature in features.Where(feature => !sRet.Contains(feature)))
                {
                    ret.IsSuccessful = false;
                    ret.Message.Add("IIS功能 " + feature + "未开启！");
                }
      
                ret.WorkStatus = true;
            }
            catch (Exception ex)
            {
                // Any exception, for example from running dism, clears partial messages and puts
                // the full exception text into ErrorMessage.
                LogHelper.Error("IISEnableEnvDetector->Check", ex);
                ret.Message.Clear();
                ret.IsSuccessful = false;
                ret.WorkStatus = false;
                ret.ErrorMessage = "检查IIS模块发生错误:" + ex;
            }

            return ret;
        }

        /// <summary>
        /// Always enables the features and re-registers ASP.NET, whatever Check would report.
        /// Success is reported whenever neither step throws.
        /// </summary>
        public override WorkResult Repair(List<EnvDetectorClass> deteClass)
        {
            WorkResult ret = new WorkResult();
            try
            {
                // Features are enabled first because aspnet_regiis -i registers ASP.NET with IIS,
                // which must already be installed.
                SetupIIS();
                RegIIS();
                ret.IsSuccessful = true;
                ret.WorkStatus = true;
                ret.Message.Add("IIS模块开启成功！");
            }
            catch (Exception ex)
            {
                LogHelper.Error("IISEnableEnvDetector->Repair:", ex);
                ret.Message.Clear();
                ret.IsSuccessful = false;
                ret.WorkStatus = false;
                ret.ErrorMessage = "修复IIS模块开启发生错误:" + ex;
            }
            return ret;
        }
        /// <summary>
        /// Turns the chosen list into one argument string, for example
        /// "/FeatureName:IIS-WebServerRole /FeatureName:IIS-WebServer ...". That string is appended
        /// to dism's /NoRestart /quiet /Online /Enable-Feature, which targets the running OS
        /// without prompting or rebooting.
        /// </summary>
        public void SetupIIS()
        {
            // Uses the same version strings and fallback as Check, so Repair enables exactly the
            // list that Check verifies.
            string curWinVer = CCommonHelper.GetWinVersionStr();
            string features = "";
            switch(curWinVer)
            {
                case "Windows Server 2008 R2":
                    features = string.Join(" ",this.featureNames.Select( name => string.Format("/FeatureName:{0}",name)).ToArray());
                    break;
                case "Windows Server 2012 R2":
                    features = string.Join(" ",this.featureNames4Win2012R2.Select( name => string.Format("/FeatureName:{0}",name)).ToArray());
                    break;
                case "Windows 10":
                    features = string.Join(" ",this.featureNames4Win10.Select( name => string.Format("/FeatureName:{0}",name)).ToArray());
                    break;
                default:
                    features = string.Join(" ",this.featureNames4Win7.Select( name => string.Format("/FeatureName:{0}",name)).ToArray());
                    break;
            }
            //打开IIS相关功能
            CSetupHelpr.RunProgram("dism", string.Format("/NoRestart /quiet /Online /Enable-Feature {0}", features),false);          
        }

        /// <summary>
        /// Builds absolute aspnet_regiis paths from the system drive root and runs the install
        /// switch for .NET 2.0 and 4.0. The text each command returns is not examined.
        /// </summary>
        public void RegIIS()
        {
            int winLength = Environment.SystemDirectory.Length;
            // Keeps only the first three characters of the system directory. For example,
            // "C:\Windows\System32" (19 characters) minus the last 16 leaves "C:\".
            string vol = Environment.SystemDirectory.Remove(3, winLength - 3);


            // On 64-bit Windows the Framework64 copies are run so the 64-bit ASP.NET is
            // registered; otherwise the 32-bit Framework folders are used.
            if(WindowsHelper.GetWindowsBits() == WindowsHelper.WindowsBits.OS64Bits)
            {
                WindowsHelper.RunCmd(vol + "WINDOWS\\" + @"Microsoft.NET\Framework64\v2.0.50727\aspnet_regiis -i");
                WindowsHelper.RunCmd(vol + "WINDOWS\\" + @"Microsoft.NET\Framework64\v4.0.30319\aspnet_regiis -i");
            }
            else
            {
                WindowsHelper.RunCmd(vol + "WINDOWS\\" + @"Microsoft.NET\Framework\v2.0.50727\aspnet_regiis -i");
                WindowsHelper.RunCmd(vol + "WINDOWS\\" + @"Microsoft.NET\Framework\v4.0.30319\aspnet_regiis -i");
            }
        }
    }
}
