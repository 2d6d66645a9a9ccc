/*
 * Wraps a list of AdvCheckItemModel items; the constructor keeps the list reference it is given.
 */
using System.Collections.Generic;

namespace K3CloudAssistant.Common
{
    public class AdvCheckListModel
    {
        public List<AdvCheckItemModel> FItemList { get; set; }
        public AdvCheckListModel(List<AdvCheckItemModel> lItemList)
        {
            FItemList = lItemList;
        }
    }
}
