/*
 * Drives a combo box of C-Bus levels belonging to the current group. Setting the application
 * clears the group, and setting the group reloads the list from that group's Levels, so the
 * application has to be set before the group. The add and edit commands open dialogs through
 * DelphiInterface, while CreateNewCBusObj adds a level without a dialog and polls until it
 * appears. RefreshActionSelectorList is meant to be subscribed to a group selector so this list
 * follows its choice.
 */
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CBusLogicModel;
using CBusLogicModel.CBusObjects;
using HydraCommon;
using MVVMBase.BaseViewModels;
using MVVMBase.Mapping;

namespace MVVMBase.SharedControl
{
	public class CBusLevelVM : CBusComboVM<CBusLevel>, ICbxAddEditVM<CBusLevel, string>
	{
		private CommandBase _addDataCmd;
		private CommandBase _editDataCmd;
		private CBusApplication _currentCBusApplication;

		private CBusGroup _currentCBusGroup;
		public CBusLevelVM(GlobalName globalName, UnitConst unitConst) : base(globalName, unitConst)
		{
		}

		public CBusLevelVM(CBusApplication ca, CBusGroup cg, ICBusNetworkGlobalDelphiFunctions idcs, GlobalName globalName, UnitConst unitConst) : base(globalName, unitConst)
		{
			CurrentCBusApplication = ca;
			CurrentCBusGroup = cg;
			DelphiInterface = idcs;
		}

		public CBusGroup CurrentCBusGroup
		{
			get { return _currentCBusGroup; }
			set
			{
				// The reference check keeps a reassignment of the same group from rebuilding the
				// list.
				if (ReferenceEquals(_currentCBusGroup, value)) return;
				_currentCBusGroup = value;
				RefreshDataSource(true);
			}
		}

		public CBusApplication CurrentCBusApplication
		{
			get { return _currentCBusApplication; }
			set
			{
				if (ReferenceEquals(_currentCBusApplication, value)) return;
				_currentCBusApplication = value;
				// Clearing the group empties the list through the group setter, unless the group
				// was already null.
				CurrentCBusGroup = null;
			}
		}

		public System.Windows.Input.ICommand AddDataCmd
		{
			get { return _addDataCmd ?? (_addDataCmd = new CommandBase(p => { OnAddRequest(); })); }
			set { _addDataCmd = (CommandBase) value; }
		}

		public System.Windows.Input.ICommand EditDataCmd
		{
			get { return _editDataCmd ?? (_editDataCmd = new CommandBase(p => { OnEditRequest(); })); }
			set { _editDataCmd = (CommandBase) value; }
		}

		private void OnAddRequest()
		{
			// The dialog call needs the application's network, the group's address and the
			// interface, so it is skipped when any of them is missing.
			if (CurrentCBusApplication == null || CurrentCBusGroup == null || DelphiInterface == null) return;
			string levelAddress = null;
			// The dialog hands back the new level's address through levelAddress, which is then
			// selected in the list.
			DelphiInterface.AddCBusLeveLWithGUI(MainWinHnd.ToInt32(), CurrentCBusApplication.Network.ProjectName, CurrentCBusApplication.Network.Address, CurrentCBusApplication.Address, CurrentCBusGroup.Address, out levelAddress);
			Select(levelAddress);
		}

		private void OnEditRequest()
		{
			if (DelphiInterface == null || ItemSelected == null) return;
			DelphiInterface.EditCBusLevelWithGUI(MainWinHnd.ToInt32(), CurrentCBusApplication.Network.ProjectName, CurrentCBusApplication.Network.Address, CurrentCBusApplication.Address, CurrentCBusGroup.Address, ItemSelected.Item.Address);
		}

		public override void RefreshDataSource(bool clean = false)
		{
			// The list has no source unless both an application and a group are set.
			_dataSource = (_currentCBusApplication == null || _currentCBusGroup == null) ? null : _currentCBusGroup.Levels;
			RefreshDataList(clean);
		}

		protected override void CreateNewCBusObj(int item)
		{
			if (CurrentCBusApplication == null || CurrentCBusGroup == null || DelphiInterface == null || CurrentCBusGroup.AddressAsInt == _unitConst.UnusedAddrInt) return;
			// The polling loop below runs only when this call returns true.
			bool doNotTimeOut = DelphiInterface.AddCBusLevelNoGUI(CurrentCBusApplication.Network.ProjectName, CurrentCBusApplication.Network.Address, CurrentCBusApplication.Address, CurrentCBusGroup.Address, item.ToString());
			Stopwatch timer = new Stopwatch();
			timer.Start();
			// Waits in 300 ms steps until a level whose address equals item shows up in the group,
			// or MaxDelayCreatePrjObj ms pass; with a 1000 ms limit that is four sleeps before the
			// check at about 1200 ms ends the loop.
			while (doNotTimeOut && (CurrentCBusGroup.Levels.All(x => x.AddressAsInt != item) && (timer.ElapsedMilliseconds < _unitConst.MaxDelayCreatePrjObj)))
				Thread.Sleep(300);
			timer.Stop();
			RefreshDataSource();
		}

		public void RefreshActionSelectorList(object sender, PropertyChangedEventArgsWithValue<ComboItem<CBusGroup, string>> e)
		{
			if (e.NewValue == null) return;
			ComboItem<CBusGroup, string> value = e.NewValue;
			if (value == null || value.Item == null) return;
			// A group at the unused address disables this combo but still becomes the current
			// group.
			IsEnabled = value.Item.AddressAsInt != _unitConst.UnusedAddrInt;
			CurrentCBusGroup = value.Item;
		}
	}
}
