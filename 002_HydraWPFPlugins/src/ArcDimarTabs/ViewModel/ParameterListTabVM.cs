using HydraCommon;
using MVVMBase;
using MVVMBase.DictionaryViewModel;

namespace ArcDimarTabs.ViewModel
{
    /// <summary>
    /// View model of a tab that edits a list of unit parameters: their values by parameter name,
    /// bound as Parameters[name].
    /// </summary>
    public class ParameterListTabVM : ViewModelBase, IHelpId
    {
        public ParameterListTabVM(string helpId)
        {
            HelpId = helpId;
            Parameters = new ObservableDictionary<string, string>();
        }

        public string HelpId { get; private set; }

        public ObservableDictionary<string, string> Parameters { get; private set; }
    }
}
