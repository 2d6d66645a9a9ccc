/*
 * Data holders for a list of network hosts. LanInfosModel keeps the list it is given, and each
 * LanInfoDetailModel pairs an IP address string with a computer name.
 */
using System.Collections.Generic;

namespace K3CloudAssistant.Common
{
    public class LanInfosModel
    {
        public List<LanInfoDetailModel> FLanInfos;
        public LanInfosModel(List<LanInfoDetailModel> lRet)
        {
            FLanInfos = lRet;
        }
    }

    public class LanInfoDetailModel
    {
        public string FIPAddress { get; set; }
        public string FComputerName { get; set; }
        public LanInfoDetailModel(string sIpAddress, string sComputerName)
        {
            FIPAddress = sIpAddress;
            FComputerName = sComputerName;
        }
    }
}
