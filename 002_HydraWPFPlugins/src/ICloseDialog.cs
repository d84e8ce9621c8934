/*
 * Declares the host-side callback, registered under a fixed GUID, that the plugin calls to close
 * the native unit dialog.
 */
using System;
using System.Runtime.InteropServices;
using RemObjects.Hydra.CrossPlatform;

namespace HydraWPFPlugins
{
    /// <summary>
    /// 单元关闭时的弹出对话框回调接口
    /// </summary>
	[Guid("8BD0BC47-73C7-4C66-BBC9-70A86229CFB9")]
    public interface ICloseDialog : IHYCrossPlatformInterface
    {
        void CloseDelphiUnitDialog();
    }
}
