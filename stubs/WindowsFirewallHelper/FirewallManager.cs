// Stand-in for the WindowsFirewallHelper library, which drives the Windows firewall (a host that
// is not here). The firewall is kept in this process: one profile that is on until a caller turns
// it off, and the rules that callers add. Only the members the library's callers use.
using System.Collections.Generic;

namespace WindowsFirewallHelper
{
    public enum FirewallAction
    {
        Block,
        Allow
    }

    public enum FirewallProtocol
    {
        TCP,
        UDP
    }

    public enum FirewallProfiles
    {
        Domain,
        Private,
        Public
    }

    public class FirewallProfile
    {
        public FirewallProfiles Type { get; set; }

        /// <summary>Whether the firewall is on for this profile.</summary>
        public bool Enable { get; set; }
    }

    public class FirewallRule
    {
        public string Name { get; set; }
        public FirewallProfiles Profiles { get; set; }
        public FirewallAction Action { get; set; }
        public FirewallProtocol Protocol { get; set; }
        public ushort LocalPorts { get; set; }
        public bool IsEnable { get; set; }
    }

    public class FirewallManager
    {
        public static FirewallManager Instance { get; } = new FirewallManager();

        private readonly FirewallProfile m_profile = new FirewallProfile { Type = FirewallProfiles.Private, Enable = true };

        public ICollection<FirewallRule> Rules { get; } = new List<FirewallRule>();

        /// <summary>The active profile.</summary>
        public FirewallProfile GetProfile()
        {
            return m_profile;
        }

        /// <summary>Makes an enabled inbound rule for one local port; the caller adds it to Rules.</summary>
        public FirewallRule CreatePortRule(FirewallProfiles profile, string name, FirewallAction action, ushort port, FirewallProtocol protocol)
        {
            return new FirewallRule { Profiles = profile, Name = name, Action = action, LocalPorts = port, Protocol = protocol, IsEnable = true };
        }
    }
}
