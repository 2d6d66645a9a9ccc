/*
 * Plain data holder for one advanced check item: a name, an enabled flag and a type string, all
 * set once by the constructor.
 */
namespace K3CloudAssistant.Common
{
    public class AdvCheckItemModel
    {
        public string FCheckItemName { get; set; }
        public bool FEnable { get; set; }
        public string FK3Type { get; set; }
        public AdvCheckItemModel(string sCheckItemName, bool bEnable, string sK3Type)
        {
            FCheckItemName = sCheckItemName;
            FEnable = bEnable;
            FK3Type = sK3Type;
        }
    }
}
