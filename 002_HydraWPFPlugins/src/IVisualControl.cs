/*
 * Declares the cross-platform contract the host uses to drive a unit dialog: create it inside a
 * native window handle, close it, and toggle its OK, Apply, Reset and Template buttons. Both
 * plugins in this assembly implement it.
 */
using System;
using System.Runtime.InteropServices;
using RemObjects.Hydra.CrossPlatform;

namespace HydraWPFPlugins
{
	[Guid("1E40745F-ABBA-4B23-A264-F59CE2362774")]
    public interface IVisualControl : IHYCrossPlatformInterface
    {
        bool OnCreateUnitDialog(string projectName, string networkAddress, string unitAddress, bool databaseUnit,
            string connectionAddress, string portNumber, string unitCaption, int hwnd, bool isReadOnly, string parameters);

        bool OnCloseUnitDialog();

        void SetOkBtnEnable(bool enable);

        void SetApplyBtnEnable(bool enable);

        void SetResetBtnEnable(bool enable);

        void SetTemplateBtnEnable(bool enable);
    }
}
