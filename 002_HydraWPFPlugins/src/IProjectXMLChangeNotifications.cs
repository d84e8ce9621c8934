/*
 * Declares the cross-platform interface through which the host reports project XML changes to the
 * plugin and forwards log messages and log shutdown.
 */
using System;
using System.Runtime.InteropServices;
using RemObjects.Hydra.CrossPlatform;

namespace HydraWPFPlugins
{
	/// <summary>
     /// 工网XML修改通知外部插件，供外部插件调用
     /// </summary>
	[Guid("5F6AC9AA-2A64-47AB-9BE1-F4E766FA1917")]
    public interface IProjectXMLChangeNotifications : IHYCrossPlatformInterface
    {
        void OnProjectXMLChanged(string ProjectName);

        void SharpLog(string level, string info);

        void ShutDownLog();
    }
}
