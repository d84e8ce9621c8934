using System;
using RemObjects.Hydra;
using HydraWPFPlugins;
using HydraCommon;
using System.Runtime.InteropServices;
using RemObjects.Hydra.CrossPlatform;

namespace HydraWPFPlugins
{
    /// <summary>
    /// 与主程序交互的可视化插件
    /// </summary>
    public partial class ArcDimVisualPlugin
    {
    }

    /// <summary>
    /// 示例插件
    /// </summary>
    public partial class HydraExampleVisualPlugin
    {
    }

    [Guid("82C6F286-BE1C-419A-A0A2-29EC5AB208A0")]
    public class WrappersArcDim : RemObjects.Hydra.WPF.Internal.VisualPluginWrapper, IVisualControl
    {
        #region IVisualControl Members

        private ArcDimVisualPlugin PluginInstance
        {
            get { return base.PluginInstance as ArcDimVisualPlugin; }
        }

        public bool OnCreateUnitDialog(string projectName, string networkAddress, string unitAddress,
            bool databaseUnit, string connectionAddress, string portNumber, string unitCaption,
            int hwnd, bool isReadOnly, string parameters)
        {
            return PluginInstance.OnCreateUnitDialog(projectName, networkAddress, unitAddress,
            databaseUnit, connectionAddress, portNumber, unitCaption, hwnd, isReadOnly, parameters);

        }

        public bool OnCloseUnitDialog()
        {
            return PluginInstance.OnCloseUnitDialog();
        }

        public void SetOkBtnEnable(bool enable)
        {
            PluginInstance.SetOkBtnEnable(enable);
        }

        public void SetApplyBtnEnable(bool enable)
        {
            PluginInstance.SetApplyBtnEnable(enable);
        }

        public void SetResetBtnEnable(bool enable)
        {
            PluginInstance.SetResetBtnEnable(enable);
        }

        public void SetTemplateBtnEnable(bool enable)
        {
            PluginInstance.SetTemplateBtnEnable(enable);
        }
        #endregion

    }

    [Guid("AC1B3C3B-2B15-418B-8872-796ECC14DF36")]
    public class WrappersExample : RemObjects.Hydra.WPF.Internal.VisualPluginWrapper, IVisualControl
    {
        #region IVisualControl Members

        private HydraExampleVisualPlugin PluginInstance
        {
            get { return base.PluginInstance as HydraExampleVisualPlugin; }
        }

        public bool OnCreateUnitDialog(string projectName, string networkAddress, string unitAddress,
            bool databaseUnit, string connectionAddress, string portNumber, string unitCaption,
            int hwnd, bool isReadOnly, string parameters)
        {
            return PluginInstance.OnCreateUnitDialog(projectName, networkAddress, unitAddress,
                databaseUnit, connectionAddress, portNumber, unitCaption, hwnd, isReadOnly, parameters);

        }
        /// <summary>
        /// 关闭单元对话框操作
        /// </summary>
        public bool OnCloseUnitDialog()
        {
            return PluginInstance.OnCloseUnitDialog();
        }

        public void SetOkBtnEnable(bool enable)
        {
            PluginInstance.SetOkBtnEnable(enable);
        }

        public void SetApplyBtnEnable(bool enable)
        {
            PluginInstance.SetApplyBtnEnable(enable);
        }

        public void SetResetBtnEnable(bool enable)
        {
            PluginInstance.SetResetBtnEnable(enable);
        }

        public void SetTemplateBtnEnable(bool enable)
        {
            PluginInstance.SetTemplateBtnEnable(enable);
        }

        #endregion

    }
}
