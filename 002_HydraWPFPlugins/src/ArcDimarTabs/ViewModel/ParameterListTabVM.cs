using System.Collections.Generic;
using CBusLogicModel;
using HydraCommon;
using MVVMBase;

namespace ArcDimarTabs.ViewModel
{
    /// <summary>
    /// View model of a tab that edits a list of unit parameters: a name/value copy of each
    /// parameter, so the tab can bind each value two-way.
    /// </summary>
    public class ParameterListTabVM : ViewModelBase, IHelpId
    {
        public ParameterListTabVM(string helpId)
        {
            HelpId = helpId;
            Parameters = new List<PPAttribute>();
        }

        public string HelpId { get; private set; }

        public List<PPAttribute> Parameters { get; private set; }
    }
}
