using MVVMBase;

namespace WPFCommonControls.ViewModel
{
    /// <summary>
    /// The choices of SaveDialog. The caller sets them before showing the dialog and reads them
    /// back after it closes.
    /// </summary>
    public class SaveDialogViewModel : ViewModelBase
    {
        private bool _allowNetworkSave;
        private bool _isNetworkConnected;
        private bool _saveToDatabase;
        private bool _saveToNetwork;
        private bool _entireUnit;

        public bool AllowNetworkSave
        {
            get { return _allowNetworkSave; }
            set
            {
                SetProperty(ref _allowNetworkSave, value, () => AllowNetworkSave);
                OnPropertyChanged(() => CanSaveToNetwork);
                OnPropertyChanged(() => SaveToNetwork);
            }
        }

        public bool IsNetworkConnected
        {
            get { return _isNetworkConnected; }
            set
            {
                SetProperty(ref _isNetworkConnected, value, () => IsNetworkConnected);
                OnPropertyChanged(() => CanSaveToNetwork);
                OnPropertyChanged(() => SaveToNetwork);
            }
        }

        /// <summary>
        /// The network choice is offered only when the unit allows it and the network is open.
        /// </summary>
        public bool CanSaveToNetwork
        {
            get { return _allowNetworkSave && _isNetworkConnected; }
        }

        public bool SaveToDatabase
        {
            get { return _saveToDatabase; }
            set { SetProperty(ref _saveToDatabase, value, () => SaveToDatabase); }
        }

        /// <summary>
        /// Reads false while the network choice is not offered, whatever was set.
        /// </summary>
        public bool SaveToNetwork
        {
            get { return _saveToNetwork && CanSaveToNetwork; }
            set { SetProperty(ref _saveToNetwork, value, () => SaveToNetwork); }
        }

        /// <summary>
        /// True sends every parameter of the unit, false only the changed ones.
        /// </summary>
        public bool EntireUnit
        {
            get { return _entireUnit; }
            set { SetProperty(ref _entireUnit, value, () => EntireUnit); }
        }
    }
}
