/*
 * A minimal WPF visual plugin that implements IVisualControl with no behaviour. OnCreateUnitDialog
 * and OnCloseUnitDialog return true at once, and the four button setters have empty bodies. The
 * host reaches it through the WrappersExample wrapper named in its attribute, and its constructor
 * only builds the XAML-defined layout.
 */
using RemObjects.Hydra;
using RemObjects.Hydra.CrossPlatform;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Markup;
using System.Xml.Serialization;
using RemObjects.Hydra.WPF;
namespace HydraWPFPlugins
{
    [NeedsManagedWrapper(typeof(WrappersExample))]
    [VisualPlugin]
    [Plugin]
    public partial class HydraExampleVisualPlugin : RemObjects.Hydra.WPF.VisualPlugin, IVisualControl
    {
        public HydraExampleVisualPlugin()
        {
            InitializeComponent();
        }

        #region IVisualControl 成员

        public bool OnCreateUnitDialog(string projectName, string networkAddress, string unitAddress,
            bool databaseUnit, string connectionAddress, string portNumber, string unitCaption,int hwnd, bool isReadOnly, string parameters)
        {
            return true;
        }

        /// <summary>
        /// 关闭单元对话框操作
        /// </summary>
        public bool OnCloseUnitDialog()
        {
            return true;
        }

        public void SetOkBtnEnable(bool enable)
        {

        }

        public void SetApplyBtnEnable(bool enable)
        {

        }

        public void SetResetBtnEnable(bool enable)
        {

        }

        public void SetTemplateBtnEnable(bool enable)
        {

        }

        #endregion
    }
}
