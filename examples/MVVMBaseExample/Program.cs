/*
 * A console walk-through of MVVMBase view models with no window: a combo and its selection event,
 * a property broadcast over a dictionary of view models, the level conversion helpers, and a level
 * combo over group 56/1 of network 254. The last part needs a C-Gate server. GetConnection makes
 * the plain connection current in CGateCommunicatorFactory, and ExampleHost later reaches C-Gate
 * through that same current connection when it adds a level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CBusLogicModel;
using CBusLogicModel.CBusObjects;
using HydraCommon;
using MVVMBase;
using MVVMBase.BaseViewModels;
using MVVMBase.DictionaryViewModel;
using MVVMBase.Mapping;
using MVVMBase.SharedControl;
using SharpCGateCommunicator;

namespace MVVMBaseExample
{
    /// <summary>
    /// The library's names and constants are read through subclass instances.
    /// </summary>
    class ExampleNames : GlobalName
    {
    }

    class ExampleConst : UnitConst
    {
    }

    /// <summary>
    /// Plays the host program's part for the level combo: prints each request, and adds a level
    /// to C-Gate's database and reloads the network, as the host does.
    /// </summary>
    class ExampleHost : ICBusNetworkGlobalDelphiFunctions
    {
        /// <summary>
        /// The network that is reloaded after each level C-Gate accepts.
        /// </summary>
        private readonly CBusNetwork _network;

        public ExampleHost(CBusNetwork network)
        {
            _network = network;
        }

        /// <summary>
        /// The out value is set first, so the caller gets "64" even when C-Gate refuses the add.
        /// AddLevel's result is not passed back here.
        /// </summary>
        public void AddCBusLeveLWithGUI(int hWnd, string projectName, string networkAddress, string appAddress, string groupAddress, out string levelAddress)
        {
            // The host's dialog would ask the user; here the answer is level 64.
            levelAddress = "64";
            Console.WriteLine("Host: add-level dialog for //{0}/{1}/{2}/{3} (window {4}), user enters {5}", projectName, networkAddress, appAddress, groupAddress, hWnd, levelAddress);
            AddLevel(projectName, networkAddress, appAddress, groupAddress, levelAddress);
        }

        public void EditCBusLevelWithGUI(int hWnd, string projectName, string networkAddress, string appAddress, string groupAddress, string levelAddress)
        {
            Console.WriteLine("Host: edit-level dialog for //{0}/{1}/{2}/{3}/{4}", projectName, networkAddress, appAddress, groupAddress, levelAddress);
        }

        /// <summary>
        /// Unlike the dialog form, this reports AddLevel's outcome: false when C-Gate refuses the
        /// path.
        /// </summary>
        public bool AddCBusLevelNoGUI(string projectName, string networkAddress, string appAddress, string groupAddress, string levelAddress)
        {
            Console.WriteLine("Host: create level //{0}/{1}/{2}/{3}/{4}", projectName, networkAddress, appAddress, groupAddress, levelAddress);
            return AddLevel(projectName, networkAddress, appAddress, groupAddress, levelAddress);
        }

        private bool AddLevel(string projectName, string networkAddress, string appAddress, string groupAddress, string levelAddress)
        {
            // string.Join puts "/" between the leading "/" and each part. So HOME, 254, 56, 1 and
            // 64 give "//HOME/254/56/1/64", the C-Gate path of the level.
            var path = string.Join("/", "/", projectName, networkAddress, appAddress, groupAddress, levelAddress);
            // Uses the factory's current connection, the one Main opened, rather than a connection
            // held by this class.
            var result = CGateCommunicatorFactory.Connection.DBAdd(path);
            if (result.Status != ResultStatus.Succ)
            {
                Console.WriteLine("Host: C-Gate refused {0}:{1}", path, result.GetErrorStr());
                return false;
            }
            // The network is reloaded only after a successful add, so its data matches C-Gate's
            // database again.
            _network.RefreshData();
            return true;
        }

        public void OnCSharpProjectXMLChanged(string projectName)
        {
            Console.WriteLine("Host: project {0} changed", projectName);
        }

        public void ShowDelphiHelp(string helpId)
        {
            Console.WriteLine("Host: help {0}", helpId);
        }

        public void BarCodeScan(out string serialNumber, out string catalogNumber)
        {
            // Both outs are null because there is no scanner here, so callers get no serial or
            // catalogue number.
            serialNumber = null;
            catalogNumber = null;
            Console.WriteLine("Host: no barcode scanner here");
        }
    }

    /// <summary>
    /// A channel view model that hears the level changes of the others.
    /// </summary>
    class ChannelVM : ViewModelBase, IListenPropertyChange<int>
    {
        private readonly string _name;

        public ChannelVM(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Only prints what it receives. A call for Level with 0 and 200 prints "Channel 2 heard
        /// Level: 0 -&gt; 200" for the second channel.
        /// </summary>
        public void AcceptPropertyChange(object sender, PropertyChangedEventArgsWithValue<int> e)
        {
            Console.WriteLine("  {0} heard {1}: {2} -> {3}", _name, e.PropertyName, e.OldValue, e.NewValue);
        }
    }

    /// <summary>
    /// Shows MVVMBase's view models without a window: a combo and its selection event, a
    /// dictionary broadcast, the level conversions, and the level combo over network 254 of the
    /// C-Gate server (the stand-in) at 127.0.0.1, port 20023 or the first argument.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // The only argument, if given, is the plain C-Gate port. It must be a whole number,
            // because int.Parse throws otherwise.
            var port = args.Length > 0 ? int.Parse(args[0]) : 20023;

            Console.WriteLine("Combo view model:");
            // Three values, of which only 0 and 255 are given display names by the dictionary.
            var scenes = new PrimiBasicComboVM<int>(new[] { 0, 128, 255 }, new Dictionary<int, string> { { 0, "Off" }, { 255, "Full" } });
            Console.WriteLine("  items: {0}", string.Join(", ", scenes.DataList.Select(x => x.Name)));
            // The handler allows a null OldValue and prints it as "nothing".
            scenes.SelectItemHandler += (s, e) => Console.WriteLine("  selected {0} (was {1})", e.NewValue.Name, e.OldValue == null ? "nothing" : e.OldValue.Name);
            // Selects by the int 128, then by the string "Full", the name given to 255 above.
            scenes.Select(128);
            scenes.Select("Full");

            Console.WriteLine("Dictionary broadcast from Channel 1:");
            // Three channels are stored under their keys, then Channel 1 broadcasts a Level change
            // from 0 to 200 through the dictionary. Each ChannelVM it reaches prints one line.
            var dict = new NotifyingDictionary();
            var channel1 = new ChannelVM("Channel 1");
            dict["Channel1"] = channel1;
            dict["Channel2"] = new ChannelVM("Channel 2");
            dict["Channel3"] = new ChannelVM("Channel 3");
            dict.BroadcastPropertyChange(channel1, new PropertyChangedEventArgsWithValue<int>("Level", 0, 200));

            Console.WriteLine("Conversions:");
            Console.WriteLine("  50 % = level {0}; level 200 = {1} %", ConversionHelper.PercentageToLevel(50), ConversionHelper.LevelToPercentage(200));
            Console.WriteLine("  lamp 240 V nominal, 120 V max = level {0}; level 100 = {1} V", ConversionHelper.RMSVoltageToLevel(240, 120), ConversionHelper.LevelToRMSVoltage(240, 100));

            Console.WriteLine("Level combo over //HOME/254/56/1 (C-Gate at 127.0.0.1:{0}):", port);
            // A plain, non-TLS connection on 127.0.0.1. GetConnection also makes it the factory's
            // current connection, which ExampleHost.AddLevel uses.
            var connection = CGateCommunicatorFactory.GetConnection("127.0.0.1", port, false);
            if (!connection.Connected)
            {
                Console.WriteLine("  no C-Gate server on port {0}", port);
                return 1;
            }
            // The using block disposes the network before the connection is closed below.
            using (var network = new CBusNetwork("HOME", "254", false))
            {
                var lighting = network.FindApplication("56");
                var kitchen = network.FindGroup("56", "1");
                // Both the lighting application and group 1 must be in the loaded network, or the
                // level combo is never built.
                if (lighting == null || kitchen == null)
                {
                    Console.WriteLine("  network 254 has no group 56/1");
                    return 1;
                }
                // ExampleHost gets this same network, so a level it adds is loaded back into it.
                var levels = new CBusLevelVM(lighting, kitchen, new ExampleHost(network), new ExampleNames(), new ExampleConst());
                levels.SelectItemHandler += (s, e) => Console.WriteLine("  level {0} selected", e.NewValue == null ? "none" : e.NewValue.Name);
                Console.WriteLine("  levels of {0}: {1}", kitchen.Name, string.Join(", ", levels.DataList.Select(x => x.Name)));
                // Runs the add and edit commands with no parameter. Any host request they make
                // appears as a "Host:" line.
                levels.AddDataCmd.Execute(null);
                levels.EditDataCmd.Execute(null);
                // An address the list does not hold is created through the host, then selected.
                levels.Select("200");
                Console.WriteLine("  levels of {0}: {1}", kitchen.Name, string.Join(", ", levels.DataList.Select(x => x.Name)));
            }
            connection.Disconnect();
            return 0;
        }
    }
}
