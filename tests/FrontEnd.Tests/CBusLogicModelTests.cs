using System;
using System.Collections.Generic;
using System.Linq;
using CBusLogicModel;
using CBusLogicModel.Interface;
using CBusLogicModel.Logic;
using CBusLogicModel.Units;
using CBusLogicModel.Units.ArcDimmer;
using CBusLogicModel.Units.EDLT;
using SharpCGateCommunicator;
using Xunit;

namespace FrontEnd.Tests
{
    /// <summary>
    /// CBusLogicModel against the C-Gate stand-in, over the TLS connection the host makes.
    /// </summary>
    [Collection("CGate")]
    public class CBusLogicModelTests
    {
        private readonly CGateServerFixture fixture;
        private readonly CGateConnection connection;

        public CBusLogicModelTests(CGateServerFixture fixture)
        {
            this.fixture = fixture;
            // This direct client is used only to change and check database values, independently
            // of the model's own connection.
            connection = CGateCommunicatorFactory.GetConnection("127.0.0.1", fixture.TlsPort, true);
        }

        /// <summary>
        /// GetNetwork returns the same object on every call (the first test asserts this), so all
        /// tests share one loaded network.
        /// </summary>
        private static CBusNetwork Network()
        {
            return CBusNetworkGlobalManager.GetNetwork("HOME", "254", false);
        }

        /// <summary>
        /// Returns the live list, so it must be called before LoadUnit to record every progress
        /// value in the order it was reported.
        /// </summary>
        private static List<int> Track(CBusBaseUnit unit)
        {
            var seen = new List<int>();
            unit.LoadSaveProgress.ProgressChanged += seen.Add;
            return seen;
        }

        [Fact]
        public void NetworkLoadsTheDatabaseAndRefreshesOnProjectChange()
        {
            var network = Network();
            Assert.Same(network, Network());
            Assert.True(network.IsNetworkOpen);
            Assert.Equal(new[] { "56", "202" }, network.Applications.Select(a => a.Address));
            var kitchen = network.FindGroup("56", "1");
            Assert.Equal("Kitchen", kitchen.Name);
            Assert.Equal(new[] { "128", "255" }, kitchen.Levels.Select(l => l.ToString()));
            Assert.Equal("Evening", network.FindGroup("202", "1").Levels.Single(l => l.AddressAsInt == 1).Name);

            var changed = new List<string>();
            network.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // These edits bypass the model, so they show up only after OnProjectXMLChanged. That
            // call must raise exactly one "Applications" change and update the existing group
            // object in place rather than replace it.
            Assert.Equal(ResultStatus.Succ, connection.DBAdd("//HOME/254/56/1/64").Status);
            Assert.Equal(ResultStatus.Succ, connection.DBSet("//HOME/254/56/1/TagName", "Kitchen bench").Status);
            CBusNetworkGlobalManager.OnProjectXMLChanged("HOME");

            Assert.Equal(new[] { "Applications" }, changed);
            Assert.Same(kitchen, network.FindGroup("56", "1"));
            Assert.Equal("Kitchen bench", kitchen.Name);
            Assert.Contains(kitchen.Levels, l => l.AddressAsInt == 64);
        }

        [Fact]
        public void UnitsLoadTheirParametersWithProgress()
        {
            var edlt = new EDLTUnit("HOME", "254", "10", string.Empty, false, Network(), null);
            var seen = Track(edlt);
            edlt.LoadUnit();
            Assert.True(edlt.LoadSucceeded);
            Assert.Equal("EDLT", edlt.Parameters.Single(p => p.Name == "Type").Value);
            // At least one progress value between 0 and 100 must appear, so a load that reports
            // only a jump to 100 fails.
            Assert.Contains(seen, p => p > 0 && p < 100);
            Assert.Equal(100, edlt.LoadSaveProgress.Progress);
            Assert.Equal("1.2.0", edlt.GetParameterFromCGate("FirmwareVersion", true));

            // A database unit reads the database.
            var dimmer = new ArcDimmerUnit("HOME", "254", "21", string.Empty, true, Network(), "Dimmer 6ch");
            dimmer.LoadUnit();
            Assert.True(dimmer.LoadSucceeded);
            Assert.Equal(6, dimmer.Parameters.Count(p => p.Name.StartsWith("Channel")));
            Assert.Equal("DIMAR6", dimmer.GetParameterFromCGate("Type", false));
            Assert.True(dimmer.DoPSync());
        }

        [Fact]
        public void UnknownUnitDoesNotLoad()
        {
            var unit = new EDLTUnit("HOME", "254", "99", string.Empty, false, Network(), null);
            unit.LoadUnit();
            Assert.False(unit.LoadSucceeded);
            Assert.Null(unit.GetParameterFromCGate("Type", true));
        }

        [Fact]
        public void ChangedParameterSavedToTheUnitReadsBack()
        {
            var unit = new EDLTUnit("HOME", "254", "11", string.Empty, false, Network(), null);
            unit.LoadUnit();
            var backlight = unit.Parameters.Single(p => p.Name == "BacklightLevel");
            backlight.Value = "200";
            Assert.True(unit.SaveUnit(false, true, false));
            Assert.Equal("200", unit.GetParameterFromCGate("BacklightLevel", true));

            // Reset gives C-Gate's default as a change still to be saved.
            Assert.True(unit.ResetUnit());
            // Only the local parameter changes; the unit still returns 200 because nothing has
            // been saved since the reset.
            Assert.Equal("255", backlight.Value);
            Assert.Equal("200", unit.GetParameterFromCGate("BacklightLevel", true));
        }

        [Fact]
        public void SaveDltSendsTheKeyGroupNamesInTheDefaultLanguage()
        {
            // This test builds its own network, disposed at the end, instead of using the shared
            // instance from Network().
            var network = new CBusNetwork("HOME", "254", true);
            Assert.Equal("0001", network.ProjectImages.Single().Key);
            var unit = new EDLTUnit("HOME", "254", "10", string.Empty, true, network, null);
            unit.LoadUnit();
            // Only the network object learns language 2 here; SaveDlt then sends the key group
            // names for that language.
            network.RequestSetDefaultLanguage("2");
            Assert.True(unit.SaveDlt(true));
            Assert.Equal("Bedroom", fixture.Server.Labels["LIGHTING/4/2/F1"]);
            Assert.Equal("Porch", fixture.Server.Labels["LIGHTING/5/2/F1"]);

            // The language reaches the database only through this command, which the direct DBGet
            // then confirms.
            Assert.True(unit.Network.SendSetDefaultLanguageCommand());
            Assert.Equal("2", connection.DBGet("//HOME/254/DefaultLanguage").Dict["DefaultLanguage"]);
            network.Dispose();
        }

        [Fact]
        public void ControllerSavesOnlyWhenThePromptIsAccepted()
        {
            var unit = new ArcDimmerUnit("HOME", "254", "20", string.Empty, true, Network(), "Dimmer 3ch");
            var ui = new TestUserInterface();
            var controller = new ArcDimmerUnitController(ui, unit, Network());
            Assert.True(controller.LoadUnit());
            unit.Parameters.Single(p => p.Name == "Channel3GroupAddress").Value = "5";

            // With Save left null the prompt is treated as not accepted: SaveUnit returns false,
            // FlushData is never called and the unit keeps address 3.
            ui.Prompt = new SaveUnitPromptResult { Save = null, SaveToNetwork = true };
            Assert.False(controller.SaveUnit());
            Assert.Equal(0, ui.Flushed);
            Assert.Equal("3", unit.GetParameterFromCGate("Channel3GroupAddress", true));

            // Once accepted, the unit is saved and flushed exactly once, and both the load and the
            // save ran through StartTimeConsumingWork.
            ui.Prompt = new SaveUnitPromptResult { Save = true, SaveToNetwork = true, SaveToDatabase = true };
            Assert.True(controller.SaveUnit());
            Assert.Equal(1, ui.Flushed);
            Assert.Equal(new[] { "Loading Unit", "Saving Unit" }, ui.Captions);
            Assert.Contains(100, ui.Progress);
            Assert.Equal("5", unit.GetParameterFromCGate("Channel3GroupAddress", false));
        }

        /// <summary>
        /// Stands in for the UI: it returns a prompt result fixed by the test and records captions,
        /// progress values and flush calls for assertions.
        /// </summary>
        private class TestUserInterface : IUserInterface
        {
            public ISaveUnitPromptResult Prompt;
            public int Flushed;
            public readonly List<string> Captions = new List<string>();
            public readonly List<int> Progress = new List<int>();

            public ISaveUnitPromptResult SaveUnitPrompt()
            {
                return Prompt;
            }

            // Like the progress dialog: hands its setter back, then runs the action.
            public bool StartTimeConsumingWork(string caption, Func<bool> action, ref Action<int> reportProgress)
            {
                Captions.Add(caption);
                // Because reportProgress is passed by ref, the controller receives Progress.Add,
                // and each value it reports is appended to Progress.
                reportProgress = Progress.Add;
                return action();
            }

            public bool SavingEnabled { get; set; } = true;

            /// <summary>
            /// Left empty because no test checks reloads.
            /// </summary>
            public void ReLoadData()
            {
            }

            public void FlushData()
            {
                Flushed++;
            }
        }
    }
}
