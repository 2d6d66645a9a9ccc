/*
 * Reads and changes Windows Firewall state through the WindowsFirewallHelper library: whether the
 * profile is switched off, and whether allow rules cover a local port.
 */
using System.Linq;
using WindowsFirewallHelper;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// 防火墙辅助类
    /// </summary>
    public static class CFirewallHelper
    {
        /// <summary>
        /// 防火墙是否已关闭(关闭时不拦截端口)
        /// </summary>
        public static bool CheckFirewallState()
        {
            return !FirewallManager.Instance.GetProfile().Enable;
        }

        /// <summary>
        /// 是否有启用的允许规则放开该端口
        /// </summary>
        public static bool CheckPortRuleEnable(int port)
        {
            // Disabled rules and block rules do not count, and a rule matches only when its
            // LocalPorts equals the port.
            return FirewallManager.Instance.Rules.Any(r => r.IsEnable && r.Action == FirewallAction.Allow && r.LocalPorts == port);
        }

        /// <summary>
        /// 启用该端口已有的允许规则，没有规则时返回false
        /// </summary>
        public static bool SetPortRuleEnable(int port)
        {
            // Only existing allow rules for the port are enabled and none is created; true means
            // at least one such rule exists, whether or not it was already enabled.
            var tRules = FirewallManager.Instance.Rules.Where(r => r.Action == FirewallAction.Allow && r.LocalPorts == port).ToList();
            foreach (var tRule in tRules)
            {
                tRule.IsEnable = true;
            }
            return tRules.Count > 0;
        }
    }
}
