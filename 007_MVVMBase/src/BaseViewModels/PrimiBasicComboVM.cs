/*
 * Combo view model for value types that is fed a value list and a value-to-name map, either at
 * construction or later.
 */
using System.Collections.Generic;
using WPFCommonControls;

namespace MVVMBase.BaseViewModels
{
    public class PrimiBasicComboVM<T>: BasicComboVM<T>, IComboSimpleVM<T, string> where T: struct 
    {
        protected PrimiBasicComboVM() : base()
        {
        }

        public PrimiBasicComboVM(IEnumerable<T> comboList, Dictionary<T, string> comboMap)
            : base()
        {
            InitialiseList(comboList, comboMap);
        }

        /// <summary>
        /// The map is set before the refresh so that the rebuilt names use it.
        /// </summary>
        public void InitialiseList(IEnumerable<T> comboList, Dictionary<T, string> comboMap)
        {
            _dataSource = comboList;
            ItemNameMAP = comboMap;
            RefreshDataList();
        }
    }
}
