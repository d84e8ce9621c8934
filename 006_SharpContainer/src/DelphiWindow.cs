/*
 * Exposes a settable native window handle through WinForms' IWin32Window interface.
 */
using System;

namespace SharpContainer
{
	class DelphiWindow : System.Windows.Forms.IWin32Window
	{
		/// <summary>
		/// Stays IntPtr.Zero until a caller assigns it.
		/// </summary>
		public IntPtr Handle { get; set; }

		public DelphiWindow()
		{
		}		
		
	}
}
