/*
 * Reads single values from an INI file, scanning the whole file on every call without caching
 * anything.
 */
using System;
using System.IO;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// 读取INI文件（如 secedit /export 导出的安全策略）
    /// </summary>
    public class IniFileFunc
    {
        private string m_path;

        public IniFileFunc(string sPath)
        {
            m_path = sPath;
        }

        /// <summary>
        /// 读取节下键的值，文件、节或键不存在时返回空串
        /// </summary>
        public string IniReadValue(string sSection, string sKey)
        {
            if (!File.Exists(m_path))
            {
                return "";
            }
            bool bInSection = false;
            // ReadAllLines recognises a byte-order mark, so UTF-16 files are read as well as UTF-8
            // files.
            foreach (string sLine in File.ReadAllLines(m_path))
            {
                string sText = sLine.Trim();
                if (sText.StartsWith("[") && sText.EndsWith("]"))
                {
                    // Each header line switches the scan into or out of the section, compared
                    // without regard to case; keys that come before any header are never matched.
                    bInSection = string.Equals(sText.Substring(1, sText.Length - 2).Trim(), sSection, StringComparison.OrdinalIgnoreCase);
                }
                else if (bInSection && sText.Contains("="))
                {
                    // Only the first = splits the line, so for Key = a=b the value is a=b; the
                    // first matching key in the section wins.
                    int iPos = sText.IndexOf('=');
                    if (string.Equals(sText.Substring(0, iPos).Trim(), sKey, StringComparison.OrdinalIgnoreCase))
                    {
                        return sText.Substring(iPos + 1).Trim();
                    }
                }
            }
            return "";
        }
    }
}
