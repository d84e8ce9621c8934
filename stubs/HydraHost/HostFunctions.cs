// Stand-in for the Hydra host's (the Delphi Toolkit's) host object: the functions a plug-in reaches
// through VisualPlugin.Host. Each call is printed; the answers come from this program's options.
using System;
using System.Windows.Forms;
using HydraCommon;
using HydraWPFPlugins;

namespace HydraHost
{
    public class HostFunctions : ICBusNetworkGlobalDelphiFunctions, ICloseDialog
    {
        private readonly Form _dialogForm;
        private readonly IProjectXMLChangeNotifications _notifications;
        private readonly string _scannedSerialNumber;
        private readonly string _scannedCatalogNumber;

        public HostFunctions(Form dialogForm, IProjectXMLChangeNotifications notifications,
            string scannedSerialNumber, string scannedCatalogNumber)
        {
            _dialogForm = dialogForm;
            _notifications = notifications;
            _scannedSerialNumber = scannedSerialNumber;
            _scannedCatalogNumber = scannedCatalogNumber;
        }

        /// <summary>
        /// A plug-in changed the project: the host passes the change on to its plug-ins.
        /// </summary>
        public void OnCSharpProjectXMLChanged(string projectName)
        {
            Console.WriteLine("OnCSharpProjectXMLChanged({0})", projectName);
            _notifications.SharpLog("Info", "Project " + projectName + " changed by a plug-in");
            _notifications.OnProjectXMLChanged(projectName);
        }

        public void ShowDelphiHelp(string helpId)
        {
            Console.WriteLine("ShowDelphiHelp({0})", helpId);
            MessageBox.Show(_dialogForm, "Help topic: " + helpId, "Help");
        }

        /// <summary>
        /// The scanner's reading is the one given on the command line (empty: nothing scanned).
        /// </summary>
        public void BarCodeScan(out string serialNumber, out string catalogNumber)
        {
            serialNumber = _scannedSerialNumber;
            catalogNumber = _scannedCatalogNumber;
            Console.WriteLine("BarCodeScan -> {0} {1}", serialNumber, catalogNumber);
        }

        // This host offers no level editor: adding is cancelled and nothing is created.
        public void AddCBusLeveLWithGUI(int hWnd, string projectName, string networkAddress, string appAddress, string groupAddress, out string levelAddress)
        {
            Console.WriteLine("AddCBusLeveLWithGUI(//{0}/{1}/{2}/{3}) -> cancelled", projectName, networkAddress, appAddress, groupAddress);
            levelAddress = null;
        }

        public void EditCBusLevelWithGUI(int hWnd, string projectName, string networkAddress, string appAddress, string groupAddress, string levelAddress)
        {
            Console.WriteLine("EditCBusLevelWithGUI(//{0}/{1}/{2}/{3}/{4})", projectName, networkAddress, appAddress, groupAddress, levelAddress);
        }

        public bool AddCBusLevelNoGUI(string projectName, string networkAddress, string appAddress, string groupAddress, string levelAddress)
        {
            Console.WriteLine("AddCBusLevelNoGUI(//{0}/{1}/{2}/{3}/{4}) -> not created", projectName, networkAddress, appAddress, groupAddress, levelAddress);
            return false;
        }

        public void CloseDelphiUnitDialog()
        {
            Console.WriteLine("CloseDelphiUnitDialog");
            _dialogForm.Close();
        }
    }
}
