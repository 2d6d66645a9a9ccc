/*
 * Data model for resource configuration. ResConfigModel holds a list of ResInfo entries, each
 * tying a Windows version, OS bitness and type string to a list of resource name strings. The
 * ResInfo constructor replaces the initial empty list with the one it is given.
 */
using System.Collections.Generic;

namespace K3CloudAssistant.Common
{
    public class ResConfigModel
    {
        public List<ResInfo> ResInfoLists = new List<ResInfo>();
        public ResConfigModel()
        {
            
        }
    }

    public class ResInfo
    {
        public string FWinVersion { get; set; }
        public string FOSBits { get; set; }
        public string FK3Type { get; set; }
        public List<string> FRes = new List<string>();
        public ResInfo(string FWinVersion, string FOSBits, string FK3Type, List<string> FRes)
        {
            this.FWinVersion = FWinVersion;
            this.FOSBits = FOSBits;
            this.FK3Type = FK3Type;
            this.FRes = FRes;
        }
    }
}
