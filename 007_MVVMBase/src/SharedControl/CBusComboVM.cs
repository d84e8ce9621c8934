using System;
using System.Linq;
using CBusLogicModel.CBusObjects.BaseObjects;
using HydraCommon;
using MVVMBase.BaseViewModels;
using MVVMBase.Mapping;

namespace MVVMBase.SharedControl
{
    /// <summary>
    /// Combo view model over C-Bus project objects. An address the user enters that the list does
    /// not hold is created through the host (CreateNewCBusObj) and then selected.
    /// </summary>
    public abstract class CBusComboVM<T> : BasicComboVM<T> where T : CBusBaseObject
    {
        protected readonly GlobalName _globalName;
        protected readonly UnitConst _unitConst;
        private bool _isEnabled = true;

        protected CBusComboVM(GlobalName globalName, UnitConst unitConst)
        {
            _globalName = globalName;
            _unitConst = unitConst;
        }

        #region Property
        /// <summary>
        /// The host that adds, edits and creates project objects.
        /// </summary>
        public ICBusNetworkGlobalDelphiFunctions DelphiInterface { get; set; }

        /// <summary>
        /// The host window, owner of the host's dialogs.
        /// </summary>
        public IntPtr MainWinHnd { get; set; }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value, () => IsEnabled); }
        }
        #endregion

        /// <summary>
        /// With clean set the selection is dropped first, so nothing is kept or reselected.
        /// </summary>
        public void RefreshDataList(bool clean)
        {
            if (clean)
                ItemSelected = null;
            RefreshDataList();
        }

        /// <summary>
        /// Reloads _dataSource from the model and then the list.
        /// </summary>
        public abstract void RefreshDataSource(bool clean = false);

        /// <summary>
        /// Has the host create the object at this address and refreshes the list.
        /// </summary>
        protected abstract void CreateNewCBusObj(int item);

        /// <summary>
        /// Selects by display name, else by address: an address the data source does not hold is
        /// created first; one it holds but the list not yet is listed by a refresh.
        /// </summary>
        public override void Select(string item)
        {
            base.Select(item);
            int address;
            if (DataList == null || item == null || DataList.Any(x => x.Name.Equals(item)) || !int.TryParse(item, out address)) return;
            if (_dataSource == null || _dataSource.All(x => x.AddressAsInt != address))
                CreateNewCBusObj(address);
            else
                RefreshDataList();
            var found = DataList.FirstOrDefault(x => x.Item.AddressAsInt == address);
            if (found != null)
                ItemSelected = found;
        }
    }
}
