/*
 * Runs the ArcDimmer unit dialog's tab mappers, the Unit Identification view model and
 * ProjectXMLChangePlugin without a window. The mapper test loads an ArcDimmerUnit from the
 * fixture's server and lets every mapper fill one shared NotifyingDictionary with its tab's view
 * model. It then edits those view models and writes them back to the unit with ToModel.
 * HydraLogPluginTests listens on UDP port 9050 for the encrypted lines that SharpLog sends, in a
 * collection of its own so no other user of that port runs alongside it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using ArcDimarTabs.Mapping;
using ArcDimarTabs.ViewModel;
using ArcDimarTabs.ViewModel.UnitIdentificationTab;
using CBusLogicModel;
using CBusLogicModel.Logic;
using CBusLogicModel.Units.ArcDimmer;
using HydraWPFPlugins;
using MVVMBase.DictionaryViewModel;
using SharpLogger;
using Xunit;

namespace FrontEnd.Tests
{
    /// <summary>
    /// 002 without WPF: the ArcDimmer dialog's tab mappers and Unit Identification view model,
    /// and ProjectXMLChangePlugin's network refresh.
    /// </summary>
    [Collection("CGate")]
    public class HydraPluginTests
    {
        /// <summary>
        /// The server fixture shared by the "CGate" collection.
        /// </summary>
        private readonly CGateServerFixture fixture;

        public HydraPluginTests(CGateServerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// The mappers as ArcDimVisualPlugin.OnCreateUnitDialog makes them.
        /// </summary>
        private static List<DataMapper> NewMappers()
        {
            // The order of this list is the order of the dictionary's keys, and so the order in
            // which the edits below number the parameters.
            return new List<DataMapper>
            {
                new UnitIdentificationTabMapperLoader("UnitIdentificationTab"),
                new ChannelsTabMapperLoader("ChannelsTab"),
                new CBusDisableTabMapperLoader("CBusDisableTab"),
                new DMXTabMapperLoader("DMXTab"),
                new LogicTabMapperLoader("LogicTab"),
                new RecoveryTabMapperLoader("RecoveryTab"),
                new SpecialScenesTabMapperLoader("SpecialScenesTab"),
                new StatusTabMapperLoader("StatusTab"),
                new DiagnosticTabMapperLoader("DiagnosticTab"),
                new CBusFadeTimesTabMapperLoader("CBusFadeTimesTab"),
                new ErrorRptTabMapperLoader("ErrorReportingTab"),
                new ScenesTabMapperLoader("ScenesTab"),
                new GlobalTabMapperLoader("GlobalTab")
            };
        }

        [Theory]
        [InlineData("20", 3)]
        [InlineData("21", 6)]
        [InlineData("22", 12)]
        public void MappersRoundTripEveryTabOfAnArcDimmer(string unitAddress, int channels)
        {
            // Opens the factory's connection to the fixture's server before the network and unit
            // are built; the returned connection is not kept.
            CGateCommunicatorFactory.GetConnection("127.0.0.1", fixture.Port, false);
            var network = CBusNetworkGlobalManager.GetNetwork("HOME", "254", false);
            var unit = new ArcDimmerUnit("HOME", "254", unitAddress, string.Empty, false, network, "ArcDimmer");
            unit.LoadUnit();
            Assert.True(unit.LoadSucceeded);
            // Picks the configuration by channel count: 3 and 6 have their own, and anything else
            // gets the 12-channel one.
            ArcDimarConf conf = channels == 3 ? ArcDimar3Conf.Ins() : channels == 6 ? (ArcDimarConf)ArcDimar6Conf.Ins() : ArcDimar12Conf.Ins();
            var dict = new NotifyingDictionary();
            var mappers = NewMappers();
            // Every mapper gets the same unit, configuration and dictionary, and FromModel stores
            // its tab's view model under the mapper's Name.
            foreach (var mapper in mappers)
            {
                mapper.Unit = unit;
                mapper.Conf = conf;
                mapper.Dict = dict;
                mapper.FromModel();
            }

            // Each tab's view model, filled from the unit's parameters
            Assert.Equal(mappers.Select(m => m.Name), dict.Keys);
            var identification = (UnitIdentificationTabVM)dict["UnitIdentificationTab"];
            Assert.Equal("DIMAR" + channels, identification.UnitType);
            Assert.Equal("DIMAR" + channels + "-1", identification.CatalogNumber);
            var channelTab = (ParameterListTabVM)dict["ChannelsTab"];
            Assert.Equal(channels, channelTab.Parameters.Count);
            // The first channel's group address comes from the unit as loaded from the server,
            // "1".
            Assert.Equal("1", channelTab.Parameters.Single(p => p.Name == "Channel1GroupAddress").Value);
            Assert.Contains(channelTab.Parameters, p => p.Name == "Channel" + channels + "GroupAddress");
            Assert.Equal("60", ((ParameterListTabVM)dict["StatusTab"]).Parameters.Single(p => p.Name == "StatusReportInterval").Value);

            // Values edited as the tabs' text boxes edit them reach the unit's parameters
            identification.SerialNumber = "00ABCDEF";
            int edited = 0;
            // Gives every parameter of every list tab its own value, counting up from 100 in
            // dictionary order.
            foreach (var tab in dict.Values.OfType<ParameterListTabVM>())
                foreach (var parameter in tab.Parameters)
                    parameter.Value = (100 + edited++).ToString();
            foreach (var mapper in mappers)
                mapper.ToModel();

            Assert.Equal("00ABCDEF", unit.Parameters.Single(p => p.Name == "SerialNumber").Value);
            // All list tabs together hold the channel group addresses plus 11 further parameters,
            // for example 14 for 3 channels.
            Assert.Equal(channels + 11, edited);
            // Channel1GroupAddress got the first value, 100, so it is the first parameter of the
            // first list tab.
            Assert.Equal("100", unit.Parameters.Single(p => p.Name == "Channel1GroupAddress").Value);
            // PrimaryApplication got the last value: with 3 channels, edited is 14, so the value
            // is "113".
            Assert.Equal((100 + edited - 1).ToString(), unit.Parameters.Single(p => p.Name == "PrimaryApplication").Value);
        }

        /// <summary>
        /// Each failing row changes one field from the valid first row: the name "DIMMER_1" gives
        /// 20140, a serial ending in G gives 20141, and an empty catalog number gives 20142.
        /// </summary>
        [Theory]
        [InlineData("DIMAR12", "000B2C03", "DIMAR12-1", 0)]
        [InlineData("DIMMER_1", "000B2C03", "DIMAR12-1", 20140)]
        [InlineData("DIMAR12", "000B2C0G", "DIMAR12-1", 20141)]
        [InlineData("DIMAR12", "000B2C03", "", 20142)]
        public void UnitIdentificationValidation(string unitName, string serialNumber, string catalogNumber, int expectedError)
        {
            var viewModel = new UnitIdentificationTabVM("UnitIdentificationTab")
            {
                UnitName = unitName,
                SerialNumber = serialNumber,
                CatalogNumber = catalogNumber
            };
            int errorId;
            string errorMessage;
            // Validate returns true exactly when no error is expected, and a message comes back
            // only together with an error.
            Assert.Equal(expectedError == 0, viewModel.Validate(out errorId, out errorMessage));
            Assert.Equal(expectedError, errorId);
            Assert.Equal(expectedError == 0, errorMessage == null);
        }

        [Fact]
        public void ProjectXMLChangedRefreshesTheProjectsNetwork()
        {
            CGateCommunicatorFactory.GetConnection("127.0.0.1", fixture.Port, false);
            var network = CBusNetworkGlobalManager.GetNetwork("HOME", "254", false);
            var changed = new List<string>();
            // The handler is subscribed before the call, so the change notices it raises are
            // caught.
            network.PropertyChanged += (sender, args) => changed.Add(args.PropertyName);

            new ProjectXMLChangePlugin().OnProjectXMLChanged("HOME");

            // The refresh shows up as a change notice for the network's Applications property.
            Assert.Contains("Applications", changed);
        }
    }

    /// <summary>
    /// ProjectXMLChangePlugin's logging, in the collection of the other users of UDP port 9050.
    /// </summary>
    [Collection("UdpPort9050")]
    public class HydraLogPluginTests
    {
        /// <summary>
        /// The lines that arrive within half a second (polled: a blocking receive's timeout is
        /// restarted by Mono whenever a garbage collection interrupts it).
        /// </summary>
        private static List<string> ReceiveLines(UdpClient listener)
        {
            var lines = new List<string>();
            var sender = new IPEndPoint(IPAddress.Any, 0);
            for (var watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < 500; )
            {
                // Each datagram is UTF-8 text encrypted with Log.LogPassword and is decrypted into
                // one line.
                if (listener.Available > 0)
                    lines.Add(CryptTool.Decrypt(Encoding.UTF8.GetString(listener.Receive(ref sender)), Log.LogPassword));
                else
                    Thread.Sleep(20);
            }
            return lines;
        }

        [Fact]
        public void SharpLogSendsALineAndShutDownLogClosesTheLog()
        {
            var plugin = new ProjectXMLChangePlugin();
            // The listener is bound to loopback port 9050 before anything is logged, so the
            // plugin's lines arrive here.
            using (var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 9050)))
            {
                plugin.SharpLog("Info", "from the Hydra host");
                // The line is matched only on its ending, including the "(DEBUG)" tag it carries.
                Assert.Contains(ReceiveLines(listener), line => line.EndsWith("(DEBUG) from the Hydra host"));

                // After ShutDownLog, a further SharpLog sends nothing that arrives within the half
                // second.
                plugin.ShutDownLog();
                try
                {
                    plugin.SharpLog("Info", "after the shutdown");
                    Assert.DoesNotContain(ReceiveLines(listener), line => line.Contains("after the shutdown"));
                }
                finally
                {
                    // Log's socket is shared by the whole test run
                    typeof(Log).GetField("sock", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new UdpClient());
                }
            }
        }
    }
}
