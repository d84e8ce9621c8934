/*
 * Hosts the configuration dialog for an arc dimmer unit inside a native host window, driven
 * through IVisualControl. OnCreateUnitDialog must run first. It builds the unit and its controller
 * and a NotifyingDictionary that becomes the DataContext. It picks a 3, 6 or 12 channel
 * configuration from the parameters string and wires the tab mappers. ReLoadData and FlushData
 * then move data between the unit model and the tab view models through those mappers. The button
 * handlers validate the view models and ask the controller to save, reset or apply templates. A
 * network PropertyChanged handler refreshes the tabs and is detached on close or on the next
 * creation.
 */
using System;
using RemObjects.Hydra;
using RemObjects.Hydra.CrossPlatform;
using System.Collections.Generic;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Controls;
using HydraCommon;
using MVVMBase;

namespace HydraWPFPlugins
{
    [VisualPlugin]
    [NeedsManagedWrapper(typeof(WrappersArcDim))]
    [Plugin]
    public partial class ArcDimVisualPlugin : RemObjects.Hydra.WPF.VisualPlugin, IVisualControl, CBusLogicModel.Interface.IUserInterface
    {
        #region Filed Properties

        /// <summary>
        /// Built on the first OnCreateUnitDialog of this instance and reused on later calls; it is
        /// null until then, so ReLoadData and FlushData depend on that call having run.
        /// </summary>
        private IEnumerable<ArcDimarTabs.Mapping.DataMapper> _mappers;

        /// <summary>
        /// Root view model and DataContext: it holds the host, the controller, the channel
        /// configuration and the LoadingData flag, and the F10 handler reads the identification tab
        /// view model from it under the key UnitIdentificationTab.
        /// </summary>
        private MVVMBase.DictionaryViewModel.NotifyingDictionary _dictVM; //字典类型ViewModel

        /// <summary>
        /// Copied from databaseUnit and used as the save dialog's initial choice for saving to the
        /// database.
        /// </summary>
        private bool _openedFromDatabase;
        /// <summary>
        /// Computed at the end of OnCreateUnitDialog; it decides whether the save dialog offers
        /// network saving and whether that option starts selected.
        /// </summary>
        private bool _saveToNetworkEnabled;

        /// <summary>
        /// Native owner handle for every dialog this plugin opens, and also handed to the
        /// controller.
        /// </summary>
        private IntPtr _parentHwnd; //父窗口句柄

        // MVC模式Controller
        private CBusLogicModel.Units.ArcDimmer.ArcDimmerUnitController _unitController;

        // The unit's network and the handler that refreshes the tabs; removed when the dialog closes or opens again
        private CBusLogicModel.CBusNetwork _refreshNetwork;
        private System.ComponentModel.PropertyChangedEventHandler _refreshHandler;

        #endregion

        #region Construction

        public ArcDimVisualPlugin()
        {
            //！！！创建窗体后，Host值才被调用者传入，接下来才能使用Host属性
            InitializeComponent();            
        }

        #endregion

        #region IVisualControl Members

        /// <summary>
        /// 创建单元对话框,由控件管理器调用。
        /// </summary>
        /// <param name="connectionAddress">TCP连接地址，用于创建网络对象添加到对象集中</param>
        /// <param name="hwnd">调用者窗体的句柄，使得控件放到调用者的面板上</param>
        /// <param name="isReadOnly">是否可改UnitGUI</param>
        public bool OnCreateUnitDialog(string projectName, string networkAddress, string unitAddress,
            bool databaseUnit, string connectionAddress, string portNumber, string unitCaption,
            int hwnd, bool isReadOnly, string parameters)
        {
            _openedFromDatabase = databaseUnit;

            _parentHwnd = (IntPtr)hwnd;

            // SavingEnabled starts as the inverse of isReadOnly and is cleared later if the first
            // load throws.
            this.SavingEnabled = (!isReadOnly);

            var network = CBusLogicModel.Logic.CBusNetworkGlobalManager.GetNetwork(projectName, networkAddress, true)
                as CBusLogicModel.CBusNetwork;

            // 先建Controller，里面的Unit 有 HydraHostInterface
            var unit = new CBusLogicModel.Units.ArcDimmer.ArcDimmerUnit(projectName, networkAddress, unitAddress,
                                                                        string.Empty, databaseUnit, network, unitCaption);
            // The controller receives this plugin as its user interface together with the parent
            // handle, and LoadUnit runs before any view model exists.
            _unitController = new CBusLogicModel.Units.ArcDimmer.ArcDimmerUnitController(
                                this, unit, network) { DelphiWindHandler = this._parentHwnd };
            _unitController.LoadUnit();


            // 建立字典类型根ViewModel
            _dictVM = new MVVMBase.DictionaryViewModel.NotifyingDictionary();
            _dictVM["DelphiHost"] = this.Host;
            _dictVM["Controller"] = this._unitController;

            //*****************************************
            //决定初始化里面哪些ViewModel和映射对象
            //*****************************************
            int channelNum = Convert.ToInt32(parameters.KeyValue2Dict(';', '=', true)["CHANNELNUM"]);

            ArcDimarTabs.Mapping.ArcDimarConf conf;
            // CHANNELNUM is read from a ';'-separated list of key=value pairs; for example
            // CHANNELNUM=6 selects ArcDimar6Conf, and any value other than 3, 6 or 12 falls back
            // to the 12-channel configuration.
            switch (channelNum)
            {
                case 3:
                    conf = ArcDimarTabs.Mapping.ArcDimar3Conf.Ins();
                    break;
                case 6:
                    conf = ArcDimarTabs.Mapping.ArcDimar6Conf.Ins();
                    break;
                case 12:
                    conf = ArcDimarTabs.Mapping.ArcDimar12Conf.Ins();
                    break;
                default:
                    conf = ArcDimarTabs.Mapping.ArcDimar12Conf.Ins();
                    break;
            }
            // The same configuration object is also handed to every mapper below.
            _dictVM["ArcDimmarConf"] = conf;
            
            //*****************************************

            // 当单元所在的网络Application状态有变化时，要求Tabs模块更新数据，
            // 要求立刻刷新，不然控件的ItemsSource更新不及时，导致语言的ElementName绑定时找不到该Items控件
            var unitNetwork = unit.Network as CBusLogicModel.CBusNetwork;
            // Detaches a handler left by an earlier OnCreateUnitDialog on this instance, so a
            // reopened dialog does not refresh twice for one change.
            RemoveRefreshHandler();
            _refreshNetwork = unitNetwork;
            if (unitNetwork != null)
                unitNetwork.PropertyChanged += _refreshHandler = (sender, args) =>
                {
                    // Only changes to the network's Applications property trigger a refresh; all
                    // other property names are ignored.
                    if (!args.PropertyName.Equals("Applications"))
                        return;
                    Action act = () =>
                    {
                        _dictVM.BroadcastPropertyChange(sender, new MVVMBase.PropertyChangedEventArgsWithValue<CBusLogicModel.CBusApplication>(args.PropertyName, null, null), true);
                    };
                    // Dispatcher.Invoke runs the broadcast on the dialog's UI thread and blocks
                    // the raising thread until it finishes; the old and new values are passed as
                    // null and sender is forwarded unchanged.
                    this.Dispatcher.Invoke(act);
                };

            // 为各个可编辑Tab初始化生成VM模式分离数据的工具类DataMapper实例
            _mappers = _mappers ?? new List<ArcDimarTabs.Mapping.DataMapper>
            {
                    new ArcDimarTabs.Mapping.UnitIdentificationTabMapperLoader("UnitIdentificationTab"),
                    new ArcDimarTabs.Mapping.ChannelsTabMapperLoader("ChannelsTab"),
                    new ArcDimarTabs.Mapping.CBusDisableTabMapperLoader("CBusDisableTab"),
                    new ArcDimarTabs.Mapping.DMXTabMapperLoader("DMXTab"),
                    new ArcDimarTabs.Mapping.LogicTabMapperLoader("LogicTab"),
                    new ArcDimarTabs.Mapping.RecoveryTabMapperLoader("RecoveryTab"),
                    new ArcDimarTabs.Mapping.SpecialScenesTabMapperLoader("SpecialScenesTab"),
                    new ArcDimarTabs.Mapping.StatusTabMapperLoader("StatusTab"),
                    new ArcDimarTabs.Mapping.DiagnosticTabMapperLoader("DiagnosticTab"),
                    new ArcDimarTabs.Mapping.CBusFadeTimesTabMapperLoader("CBusFadeTimesTab"),
                    new ArcDimarTabs.Mapping.ErrorRptTabMapperLoader("ErrorReportingTab"),
                    new ArcDimarTabs.Mapping.ScenesTabMapperLoader("ScenesTab"),
                    new ArcDimarTabs.Mapping.GlobalTabMapperLoader("GlobalTab")
                };

            // Every mapper shares the same unit, configuration and dictionary, and these must be
            // set before ReLoadData calls FromModel.
            foreach (var mapper in _mappers)
            {
                mapper.Unit = unit;
                mapper.Conf = conf;
                mapper.Dict = _dictVM;
            }


            //Model数据映射到ViewModel)
            try
            {
                // The dialog still opens when some mappers did not load, but read-only, so that
                // the partly loaded data is not saved back to the unit.
                this.ReLoadData();
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, so creation goes on and still returns
                // true.
                SharpLogger.Log.LogException(e);
                this.SavingEnabled = false;
            }

            //窗体载入数据模型
            this.DataContext = _dictVM;

            //目前CGate会把运行模式在数据库存一份
            _saveToNetworkEnabled = network.IsNetworkOpen && unit.DoPSync(); 
            //利用unit.xml里面的Type和parameters的机型对比。
            string unitTypeByCgate = unit.GetParameterFromCGate("Type", false);
            // The network option is kept only when the unit type reported by CGate matches the
            // channel count, e.g. CHANNELNUM 6 needs DIMAR6; for other channel counts no type
            // check is made and the flag keeps its value from the line above.
            switch (channelNum)
            {
                case 3:
                    _saveToNetworkEnabled &= unitTypeByCgate == "DIMAR3";
                    break;
                case 6:
                    _saveToNetworkEnabled &= unitTypeByCgate == "DIMAR6";
                    break;
                case 12:
                    _saveToNetworkEnabled &= unitTypeByCgate == "DIMAR12";
                    break;
                    
            }

            //窗体出现后设置道具框的焦点在UntIntify上，否则构建窗体或关闭窗体时，会调用ArcDimVisualPlugin_SelectedObjectsChanged引起异常
            this.UnitIdentificationTab.Focus();

            // Exceptions thrown before the ReLoadData call are not caught here and reach the
            // caller.
            return true;
        }

        /// <summary>
        /// 关闭单元对话框操作
        /// </summary>
        public bool OnCloseUnitDialog()
        {
            // The network may outlive the dialog: its refresh handler is removed. Closing is always allowed.
            RemoveRefreshHandler();
            return true;
        }

        /// <summary>
        /// Unsubscribes the stored handler from the stored network and then forgets the network, so
        /// a second call finds it null and does nothing.
        /// </summary>
        private void RemoveRefreshHandler()
        {
            if (_refreshNetwork != null)
                _refreshNetwork.PropertyChanged -= _refreshHandler;
            _refreshNetwork = null;
        }

        #region 控制窗口按扭状态

        /// <summary>
        /// These four setters let IVisualControl callers enable or disable the dialog's OK, Apply,
        /// Reset and Template buttons directly.
        /// </summary>
        public void SetOkBtnEnable(bool enable)
        {
            this.OkBtn.IsEnabled = enable;
        }

        public void SetApplyBtnEnable(bool enable)
        {
            this.ApplyBtn.IsEnabled = enable;
        }

        public void SetResetBtnEnable(bool enable)
        {
            this.ResetBtn.IsEnabled = enable;
        }

        public void SetTemplateBtnEnable(bool enable)
        {
            this.TemplateBtn.IsEnabled = enable;
        }

        #endregion

        /// <summary>
        /// 关闭时弹出保存对话框。
        /// </summary>
        public CBusLogicModel.Interface.ISaveUnitPromptResult SaveUnitPrompt()
        {
            //弹出"保存单元"对话框
            var saveDlg = new WPFCommonControls.SaveDialog();
            saveDlg.Host = this.Host;
            WindowInteropHelper helper = new WindowInteropHelper(saveDlg);
            // Setting the native parent handle as the owner keeps the WPF dialog above the host
            // window.
            helper.Owner = _parentHwnd;

            var saveDlgVM = saveDlg.DataContext as WPFCommonControls.ViewModel.SaveDialogViewModel;

            saveDlgVM.AllowNetworkSave = _saveToNetworkEnabled;

            saveDlgVM.SaveToDatabase = _openedFromDatabase;

            // Network saving starts selected exactly when it is allowed.
            saveDlgVM.SaveToNetwork = _saveToNetworkEnabled;

            // The connection state is read from the controller's network when the prompt opens,
            // not when the dialog was created.
            saveDlgVM.IsNetworkConnected = _unitController.Network.IsNetworkOpen;

            var ret = saveDlg.ShowDialog();

            // The result copies the user's final choices from the view model after ShowDialog
            // returns; afterwards the host is told the project XML changed, whatever the user
            // chose.
            var result = new CBusLogicModel.Interface.SaveUnitPromptResult
            {
                Save = ret,
                SaveToDatabase = saveDlgVM.SaveToDatabase,
                SaveToNetwork = saveDlgVM.SaveToNetwork,
                SaveEntireUnit = saveDlgVM.EntireUnit,
            };

            (this.Host as ICBusNetworkGlobalDelphiFunctions).OnCSharpProjectXMLChanged(this._unitController.Unit.ProjectName);

            return result;
        }

        /// <summary>
        /// 开始耗时工作
        /// </summary>
        /// <param name="caption"></param>
        /// <param name="action"></param>
        public bool StartTimeConsumingWork(string caption, Func<bool> action, ref Action<int> reportProgress)
        {
            _unitController.Unit.ResetLoadSaveProgress(); //不同Unit需要分别调用,添加某属性变更的通知，进度条才准确，这儿不调用的话有点异常！

            //弹出"进度条"对话框
            var progDialog = new WPFCommonControls.ProgressDialog(action, ref reportProgress, caption);
            WindowInteropHelper helper = new WindowInteropHelper(progDialog);
            helper.Owner = _parentHwnd;
            //开启任务并等待结束
            progDialog.StartTask();

            // TaskSucceed is read after StartTask returns, so the caller gets the outcome that the
            // progress dialog recorded for action.
            return progDialog.TaskSucceed;
        }

        #endregion

        /// <summary>
        /// Set to false for read-only dialogs and when the first load throws.
        /// </summary>
        public bool SavingEnabled { get; set; }

        #region Imp.Mehtods

        //加载数据
        //Model数据映射到ViewModel)
        public void ReLoadData()
        {
            // 不能使用IgnoreBroadcast = true Or ToModel，因为有部分控件绑定的不是ViewModel属性
            this._dictVM["LoadingData"] = true;

            // Mappers load in list order. LoadingData stays true for the whole pass, also when a mapper throws.
            try
            {
                foreach (var mapper in _mappers)
                    mapper.FromModel();
            }
            finally
            {
                // The finally block resets the flag even when FromModel throws, so a failed load
                // never leaves LoadingData set to true.
                this._dictVM["LoadingData"] = false;
            }
        }

        //ViewModel数据映射到Model
        public void FlushData()
        {
            // Mappers write back in list order with no exception handling, so a throw in one
            // leaves the later tabs unwritten.
            foreach (var mapper in _mappers)
                mapper.ToModel();
        }

        #endregion


        #region Event handler

        // 确定按钮事件响应
        private void OkButtonClick(object sender, RoutedEventArgs e)
        {           

            #region Validate()

            //验证数据
            foreach (object viewModel in _dictVM.Values)
            {
                // Only ViewModelBase entries are validated; the host, controller, configuration
                // and flag entries fail the type test and are skipped.
                var vm = viewModel as MVVMBase.ViewModelBase;
                if (vm != null)
                {
                    int errorCode;
                    string errorMessage;
                    bool isValid = vm.Validate(out errorCode, out errorMessage);

                    if (isValid == false)
                    {
                        MessageBox.Show(errorMessage, "Error - " + errorCode, MessageBoxButton.OK, MessageBoxImage.Error);
                        // The first failing view model shows its message with its error code in
                        // the title and stops the save, and the remaining view models are not
                        // checked.
                        return;
                    }
                }
            }

            #endregion

            // The dialog closes only when the controller reports a successful save; otherwise it
            // stays open.
            bool success = this._unitController.SaveUnit();

            //关闭窗体
            if (success)
            {
                this.CloseForm();
            }
        }

        //取消按钮事件响应
        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.CloseForm();
        }

        //应用按钮事件响应
        private void ApplyButtonClick(object sender, RoutedEventArgs e)
        {
            //验证数据
            foreach (object viewModel in _dictVM.Values)
            {
                var vm = viewModel as MVVMBase.ViewModelBase;
                if (vm != null)
                {
                    int errorCode;
                    string errorMessage;
                    bool isValid = vm.Validate(out errorCode, out errorMessage);

                    if (isValid == false)
                    {
                        MessageBox.Show(errorMessage, "Error - " + errorCode, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }
            }

            // Apply runs the same validation as OK, but the dialog stays open whatever SaveUnit
            // returns.
            this._unitController.SaveUnit();
        }

        //帮助按钮事件响应
        private void HelpButtonClick(object sender, RoutedEventArgs e)
        {
            // Help is shown only for a selected TabItem whose DataContext implements IHelpId;
            // otherwise the click does nothing.
            TabItem selectTabItem = this.MainTabs.SelectedItem as TabItem;
            if (selectTabItem == null)
            {
                return;
            }

            var tabVM = selectTabItem.DataContext as IHelpId;
            if (tabVM != null)
            {
                (this.Host as ICBusNetworkGlobalDelphiFunctions).ShowDelphiHelp(tabVM.HelpId);
            }
        }

        //重置按钮事件响应
        private void ResetButtonClick(object sender, RoutedEventArgs e)
        {
            // Answering No cancels the reset, and as the prompt states, a reset unit must still be
            // saved before the reset takes effect.
            if (System.Windows.Forms.MessageBox.Show(
                    "Are you sure you want to reset this unit back to its default settings?\r\n\r\nYou must save this unit for the reset to take effect.",
                    "Warning - 20029", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.No)
                return;

            // When the controller cannot reset the unit, the tabs are not reloaded.
            if (!this._unitController.ResetUnit())
            {
                System.Windows.Forms.MessageBox.Show(
                        "Unit Reset failed\r\n\r\nYou may need to close and reopen this unit GUI or try Unit Reset in Global Programmming.",
                        "Error - 20132", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }

            try
            {
                // The tabs are reloaded from the reset model; if the reload throws, the same
                // reset-failed error is shown even though the controller reset has already
                // happened.
                ReLoadData();
                System.Windows.Forms.MessageBox.Show("Unit programming has been successfully reset.", "Information - 20030",
                       System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                // WinformHost is refreshed only after a successful reload and the confirmation
                // message.
                ArchDim12VP.WinformHost.Refresh();
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("Unit Reset failed\r\n\r\nYou may need to close and reopen this unit GUI or try Unit Reset in Global Programmming.",
                        "Error - 20132", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        //模板按钮事件响应
        private void TemplatesButtonClick(object sender, RoutedEventArgs e)
        {
            #region 模板对话框回调函数

            // ReLoadData is handed to the template dialog as its refresh callback, so the dialog
            // can reload the tabs from the unit.
            ArcDimarTabs.RefreshDialogDelegate CallBack = new ArcDimarTabs.RefreshDialogDelegate(this.ReLoadData);

            #endregion

            ArcDimarTabs.TemplateDialog dlg = new ArcDimarTabs.TemplateDialog(this._unitController.Unit, CallBack);
            WindowInteropHelper helper = new WindowInteropHelper(dlg);
            helper.Owner = this._parentHwnd;
            dlg.ShowDialog();
            // The host control is refreshed after the template dialog closes, whatever the user
            // did in it.
            ArchDim12VP.WinformHost.Refresh();
        }

        //关闭插件窗体
        private void CloseForm()
        {
            // Closing depends on the host implementing ICloseDialog; with any other host the call
            // does nothing.
            if (this.Host is ICloseDialog)
            {
                (this.Host as ICloseDialog).CloseDelphiUnitDialog();
            }
        }

        private void TabItem_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        private void UnitIdentificationTab_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // WPF reports F10 as a system key, so it is matched on SystemKey and not on Key.
            if (e.SystemKey == System.Windows.Input.Key.F10)
            {
                if (this.Host is ICBusNetworkGlobalDelphiFunctions)
                {
                    string serialNumber;
                    string catalogNumber;
                    (this.Host as ICBusNetworkGlobalDelphiFunctions).BarCodeScan(out serialNumber,
                                                                                          out catalogNumber);
                    var unitIdentifyVM =
                        this._dictVM["UnitIdentificationTab"] as
                        ArcDimarTabs.ViewModel.UnitIdentificationTab.UnitIdentificationTabVM;

                    // An empty scan result leaves the existing serial or catalog number unchanged.
                    if (!string.IsNullOrEmpty(serialNumber))
                        unitIdentifyVM.SerialNumber = serialNumber;

                    if (!string.IsNullOrEmpty(catalogNumber))
                        unitIdentifyVM.CatalogNumber = catalogNumber;
                }
                // F10 is marked handled even when the host cannot scan, so it is not routed any
                // further.
                e.Handled = true;
            }
        }
        #endregion
    }
}
