// Stand-in for the Madaa.Lib.Win.Services MSDTC settings library. MSDTC keeps its security
// settings as DWORD values under HKLM\SOFTWARE\Microsoft\MSDTC\Security; this reads and writes
// them there (a missing value reads as 0). Only the members the library's callers use.
using Microsoft.Win32;

namespace Madaa.Lib.Win.Services.Msdtc
{
    public enum NetworkDTCAccessStatus
    {
        Disabled,
        Enabled
    }

    public enum NetworkDTCAccessClientsStatus
    {
        Disabled,
        Enabled
    }

    public enum NetworkDTCAccessAdminStatus
    {
        Disabled,
        Enabled
    }

    public enum AuthenticationRequiredType
    {
        MutualAuthenticationRequired,
        IncomingCallerAuthenticationRequired,
        NoAuthenticationRequired
    }

    public class MsdtcManager
    {
        private const string SecurityKey = "SOFTWARE\\Microsoft\\MSDTC\\Security";

        public NetworkDTCAccessStatus NetworkDtcAccess
        {
            get { return Get("NetworkDtcAccess") ? NetworkDTCAccessStatus.Enabled : NetworkDTCAccessStatus.Disabled; }
            set { Set("NetworkDtcAccess", value == NetworkDTCAccessStatus.Enabled); }
        }

        public NetworkDTCAccessClientsStatus NetworkDtcAccessClients
        {
            get { return Get("NetworkDtcAccessClients") ? NetworkDTCAccessClientsStatus.Enabled : NetworkDTCAccessClientsStatus.Disabled; }
            set { Set("NetworkDtcAccessClients", value == NetworkDTCAccessClientsStatus.Enabled); }
        }

        public NetworkDTCAccessAdminStatus NetworkDtcAccessAdmin
        {
            get { return Get("NetworkDtcAccessAdmin") ? NetworkDTCAccessAdminStatus.Enabled : NetworkDTCAccessAdminStatus.Disabled; }
            set { Set("NetworkDtcAccessAdmin", value == NetworkDTCAccessAdminStatus.Enabled); }
        }

        public bool AllowInbound
        {
            get { return Get("NetworkDtcAccessInbound"); }
            set { Set("NetworkDtcAccessInbound", value); }
        }

        /// <summary>Kept in TurnOffRpcSecurity (no authentication) and AllowOnlySecureRpcCalls (mutual).</summary>
        public AuthenticationRequiredType AuthenticationRequired
        {
            get
            {
                if (Get("TurnOffRpcSecurity"))
                    return AuthenticationRequiredType.NoAuthenticationRequired;
                return Get("AllowOnlySecureRpcCalls") ? AuthenticationRequiredType.MutualAuthenticationRequired : AuthenticationRequiredType.IncomingCallerAuthenticationRequired;
            }
            set
            {
                Set("TurnOffRpcSecurity", value == AuthenticationRequiredType.NoAuthenticationRequired);
                Set("AllowOnlySecureRpcCalls", value == AuthenticationRequiredType.MutualAuthenticationRequired);
            }
        }

        public bool EnableXaTransactions
        {
            get { return Get("XaTransactions"); }
            set { Set("XaTransactions", value); }
        }

        public bool EnableSnaLuTransactions
        {
            get { return Get("LuTransactions"); }
            set { Set("LuTransactions", value); }
        }

        private static bool Get(string sName)
        {
            using (RegistryKey tKey = Registry.LocalMachine.OpenSubKey(SecurityKey))
            {
                return tKey != null && System.Convert.ToInt32(tKey.GetValue(sName, 0)) == 1;
            }
        }

        private static void Set(string sName, bool bValue)
        {
            using (RegistryKey tKey = Registry.LocalMachine.CreateSubKey(SecurityKey))
            {
                tKey.SetValue(sName, bValue ? 1 : 0, RegistryValueKind.DWord);
            }
        }
    }
}
