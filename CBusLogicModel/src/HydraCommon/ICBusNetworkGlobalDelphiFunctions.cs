using System.Runtime.InteropServices;

namespace HydraCommon
{
    /// <summary>
    /// Functions the Delphi host offers to the plug-ins (implemented by the object behind
    /// VisualPlugin.Host). Window handles are passed as int, like IVisualControl.OnCreateUnitDialog.
    /// The odd spelling of AddCBusLeveLWithGUI is the name the host binds to.
    /// </summary>
    [Guid("5C0E2B1A-7D4F-4E2B-9A61-3F8D2C6B7E11")]
    public interface ICBusNetworkGlobalDelphiFunctions
    {
        void OnCSharpProjectXMLChanged(string projectName);

        void ShowDelphiHelp(string helpId);

        void BarCodeScan(out string serialNumber, out string catalogNumber);

        void AddCBusLeveLWithGUI(int hWnd, string projectName, string networkAddress, string appAddress, string groupAddress, out string levelAddress);

        void EditCBusLevelWithGUI(int hWnd, string projectName, string networkAddress, string appAddress, string groupAddress, string levelAddress);

        bool AddCBusLevelNoGUI(string projectName, string networkAddress, string appAddress, string groupAddress, string levelAddress);
    }
}
