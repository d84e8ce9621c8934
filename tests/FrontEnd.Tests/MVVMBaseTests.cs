/*
 * Exercises the MVVMBase view-model helpers and CBusLevelVM through small local subclasses and
 * fakes. MVVMBaseTests covers property notification, combo selection rules, broadcasts through
 * NotifyingDictionary, ObservableDictionary events and reentrancy, the conversion and string
 * helpers, CommandBase and PPAttribute conversion. CBusLevelVMTests runs in the CGate collection.
 * Its constructor connects to the CGateServerFixture port and loads network HOME/254, so the level
 * lists it checks come from that server's database. The Host fake records each request the view
 * model forwards and, for an add without GUI, adds the level later from a timer thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CBusLogicModel;
using CBusLogicModel.CBusObjects;
using HydraCommon;
using MVVMBase;
using MVVMBase.BaseViewModels;
using MVVMBase.DictionaryViewModel;
using MVVMBase.Mapping;
using MVVMBase.SharedControl;
using Xunit;

namespace FrontEnd.Tests
{
    public class MVVMBaseTests
    {
        /// <summary>
        /// Smallest ViewModelBase subclass: its setter relies on SetProperty for both the
        /// comparison and the PropertyChanged event.
        /// </summary>
        class NameVM : ViewModelBase
        {
            private string _name;
            public string Name { get { return _name; } set { SetProperty(ref _name, value, () => Name); } }
        }

        /// <summary>
        /// Empty subclasses make the generic combo bases concrete so the tests can create them.
        /// </summary>
        class IntCombo : BasicComboVM<int> { }

        enum Colour { Red, Green }
        class ColourCombo : EnumBasicComboVM<Colour> { }

        /// <summary>
        /// Records the NewValue of every change delivered to it, in arrival order, so a test can
        /// see which listeners a broadcast reached.
        /// </summary>
        class Listener<T> : IListenPropertyChange<T>
        {
            public List<T> Got = new List<T>();
            public void AcceptPropertyChange(object sender, PropertyChangedEventArgsWithValue<T> e) { Got.Add(e.NewValue); }
        }

        [Fact]
        public void SetPropertyNotifiesOnlyRealChangesAfterAssigning()
        {
            var vm = new NameVM();
            var seen = new List<string>();
            // The handler reads vm.Name, so each entry shows that the field was already assigned
            // when the event fired.
            vm.PropertyChanged += (s, e) => seen.Add(e.PropertyName + "=" + vm.Name);
            vm.Name = "a";
            // Assigning the same value again raises nothing, while null is a real change and shows
            // as an empty name in the entry.
            vm.Name = "a";
            vm.Name = null;
            Assert.Equal(new[] { "Name=a", "Name=" }, seen);
        }

        [Fact]
        public void RefreshKeepsTheSelectionOrMovesToTheFirstItem()
        {
            var combo = new IntCombo { DataSource = new[] { 1, 2, 3 } };
            var changes = new List<string>();
            // OldValue is null for the first selection, which gives the "-" prefix.
            combo.SelectItemHandler += (s, e) => changes.Add((e.OldValue == null ? "-" : e.OldValue.Name) + ">" + e.NewValue.Name);
            combo.Select(2);
            // 2 is still in the new list, so it stays selected, and the handler still fires with 2
            // as both old and new value.
            combo.DataSource = new[] { 2, 3 };
            Assert.Equal(2, combo.GetSelected());
            // 2 is gone, so the selection moves to the first item, 3, which gives the entry "2>3".
            combo.DataSource = new[] { 3, 4 };
            Assert.Equal(3, combo.GetSelected());
            Assert.Equal(new[] { "->2", "2>2", "2>3" }, changes);
            // With automatic selection off, a refresh whose list lacks the selected item leaves
            // the selection at 3.
            combo.AutoSelectAfterRefresh = false;
            combo.DataSource = new[] { 5 };
            Assert.Equal(3, combo.GetSelected());
        }

        [Fact]
        public void SelectByItemByComboItemAndByName()
        {
            // Items found in ItemNameMAP take the mapped name, and the others are named by their
            // own text, so 2 becomes "2".
            var combo = new IntCombo { ItemNameMAP = new Dictionary<int, string> { { 1, "one" } }, DataSource = new[] { 1, 2 } };
            Assert.Equal("one", combo.DataList[0].Name);
            Assert.Equal("2", combo.DataList[1].Name);
            // Selecting a ComboItem succeeds only when both its item and its name match a list
            // entry. An item that is not in the list returns false.
            Assert.False(combo.Select(new ComboItem<int, string> { Item = 1, Name = "uno" }));
            Assert.True(combo.Select(new ComboItem<int, string> { Item = 1, Name = "one" }));
            Assert.False(combo.Select(7));
            // Selecting by name picks the entry whose Name is "2". An unknown name such as "3"
            // leaves the selection as it was.
            combo.Select("2");
            Assert.Equal(2, combo.GetSelected());
            combo.Select("3");
            Assert.Equal(2, combo.GetSelected());
        }

        [Fact]
        public void EnumAndPrimitiveCombosListTheirValues()
        {
            var colours = new ColourCombo();
            // An enum combo has no list until RefreshDataList, after which the names follow the
            // enum's declaration order.
            Assert.Null(colours.DataList);
            colours.RefreshDataList();
            Assert.Equal(new[] { "Red", "Green" }, new[] { colours.DataList[0].Name, colours.DataList[1].Name });
            // PrimiBasicComboVM builds its list from its constructor arguments at once: 255 takes
            // its mapped name and 0 its own text.
            var levels = new PrimiBasicComboVM<int>(new[] { 0, 255 }, new Dictionary<int, string> { { 255, "Full" } });
            Assert.Equal("0", levels.DataList[0].Name);
            Assert.Equal("Full", levels.DataList[1].Name);
        }

        [Fact]
        public void BroadcastReachesListenersOfTheSameTypeWideOrRegisteredNarrow()
        {
            var dict = new NotifyingDictionary();
            var sender = new Listener<int>();
            var other = new Listener<int>();
            var otherType = new Listener<string>();
            dict["sender"] = sender;
            dict["other"] = other;
            dict["otherType"] = otherType;
            // A plain broadcast reaches every other listener of the same value type, but not the
            // sender itself and not the string listener.
            dict.BroadcastPropertyChange(sender, new PropertyChangedEventArgsWithValue<int>("Level", 0, 5));
            Assert.Equal(new[] { 5 }, other.Got);
            Assert.Empty(sender.Got);
            Assert.Empty(otherType.Got);
#pragma warning disable 612
            dict.Register<int>("Level", sender);
#pragma warning restore 612
            // With false as the last argument, only listeners registered for the property name are
            // reached. The sender gets 6 for Level and nothing for Other, and the unregistered
            // listener keeps only 5.
            dict.BroadcastPropertyChange(sender, new PropertyChangedEventArgsWithValue<int>("Level", 5, 6), false);
            dict.BroadcastPropertyChange(sender, new PropertyChangedEventArgsWithValue<int>("Other", 6, 7), false);
            Assert.Equal(new[] { 6 }, sender.Got);
            Assert.Equal(new[] { 5 }, other.Got);
        }

        [Fact]
        public void ObservableDictionaryRaisesAddReplaceRemoveAndReset()
        {
            var dict = new ObservableDictionary<string, int>();
            var log = new List<string>();
            dict.PropertyChanged += (s, e) => log.Add(e.PropertyName);
            dict.CollectionChanged += (s, e) => log.Add(e.Action.ToString());
            // Add raises PropertyChanged for Count, Keys, Values and Item[], then
            // CollectionChanged with Add.
            dict.Add("a", 1);
            // Writing the value already stored raises nothing.
            dict["a"] = 1;
            // A replace raises CollectionChanged first, then only Values and Item[], since the
            // count and keys are unchanged.
            dict["a"] = 2;
            // Removing a missing key raises nothing, while removing a present one raises the four
            // property names and Remove.
            dict.Remove("missing");
            dict.Remove("a");
            // Clear raises the full set of names and Reset even on a dictionary that is already
            // empty.
            dict.Clear();
            Assert.Equal(new[] { "Count", "Keys", "Values", "Item[]", "Add",
                                 "Replace", "Values", "Item[]",
                                 "Count", "Keys", "Values", "Item[]", "Remove",
                                 "Count", "Keys", "Values", "Item[]", "Reset" }, log);
        }

        [Fact]
        public void ChangeFromAHandlerIsRefusedOnlyWithSeveralHandlers()
        {
            var dict = new ObservableDictionary<string, int>();
            var reenter = true;
            // While armed, the handler adds one key named after the current count. After "a" is
            // added the count is 1, so it writes b1.
            dict.CollectionChanged += (s, e) => { if (reenter) { reenter = false; dict["b" + dict.Count] = 0; } };
            dict["a"] = 1;
            // With a single handler, a change made from inside CollectionChanged is allowed.
            Assert.True(dict.ContainsKey("b1"));
            dict.CollectionChanged += (s, e) => { };
            reenter = true;
            // With two handlers, the nested write during the event for c throws
            // InvalidOperationException out of the outer indexer set. The count is then 3 (a, b1,
            // c), so the refused key would have been b3.
            Assert.Throws<InvalidOperationException>(() => dict["c"] = 3);
            Assert.False(dict.ContainsKey("b3"));
        }

        [Fact]
        public void ConversionsAtTheTableEdges()
        {
            // The expected pairs pin the ends of each conversion: 0 and 100 percent map to levels
            // 0 and 255, and level 128 maps back to 50 percent.
            Assert.Equal(255, ConversionHelper.PercentageToLevel(100));
            Assert.Equal(0, ConversionHelper.PercentageToLevel(0));
            Assert.Equal(50, ConversionHelper.LevelToPercentage(128));
            Assert.Equal(81, ConversionHelper.RMSVoltageToLevel(240, 120));
            Assert.Equal(20, ConversionHelper.RMSVoltageToLevel(240, 20));
            // A second argument larger than the first yields -1, while 20 against 240 comes back
            // as 20.
            Assert.Equal(-1, ConversionHelper.RMSVoltageToLevel(100, 240));
            // For a first argument of 240, level 100 gives 140, and levels 0 and 255 give 50 and
            // 240.
            Assert.Equal(140, ConversionHelper.LevelToRMSVoltage(240, 100));
            Assert.Equal(50, ConversionHelper.LevelToRMSVoltage(240, 0));
            Assert.Equal(240, ConversionHelper.LevelToRMSVoltage(240, 255));
        }

        [Fact]
        public void KeyValueStringsAndSetAll()
        {
            // With the default separators ";" and "=", "x" has no "=" and "c=" has an empty value,
            // so both are dropped. Keys come back upper-cased, and the later b=3 overwrites b=2.
            var dict = "x;a=1;b=2;b=3;c=".KeyValue2Dict();
            Assert.Equal(new Dictionary<string, string> { { "A", "1" }, { "B", "3" } }, dict);
            // Here the pairs split on "," and ":", and false keeps the key's case, so the
            // lower-case "k" is found.
            Assert.Equal("1", "k:1".KeyValue2Dict(',', ':', false)["k"]);
            // A null string gives null, not an empty dictionary.
            Assert.Null(((string)null).KeyValue2Dict());
            var list = new List<int> { 1, 2, 3, 4, 5 };
            // With false the list keeps its length of five, and only the first three elements are
            // set.
            list.SetAll(3, 0, false);
            Assert.Equal(new[] { 0, 0, 0, 4, 5 }, list);
            // Without that flag the list is resized to the count, shrinking to 2 here and growing
            // to 4 on the next call.
            list.SetAll(2, 9);
            Assert.Equal(new[] { 9, 9 }, list);
            list.SetAll(4, 1);
            Assert.Equal(new[] { 1, 1, 1, 1 }, list);
            // Given only a value, every existing element is set and the count of 4 stays.
            list.SetAll(7);
            Assert.Equal(new[] { 7, 7, 7, 7 }, list);
        }

        [Fact]
        public void CommandRunsItsActionAndAsksItsPredicate()
        {
            object got = null;
            // With no predicate, CanExecute answers true for any parameter, and the action
            // receives the parameter passed to Execute.
            var open = new CommandBase(p => got = p);
            var closed = new CommandBase(p => { }, p => (int)p > 1);
            open.Execute(5);
            Assert.Equal(5, got);
            Assert.True(open.CanExecute(null));
            Assert.False(closed.CanExecute(1));
            Assert.True(closed.CanExecute(2));
            // A null action is refused when the command is built.
            Assert.Throws<ArgumentNullException>(() => new CommandBase(null));
        }

        [Fact]
        public void PPAttributesFoundByNameAndConverted()
        {
            var pps = new List<PPAttribute> { new PPAttribute("Type", "DIMAR3"), new PPAttribute("Enable", "1, 0,1") };
            var enable = pps.GetByName("Enable");
            // ConvertToUI splits the value at commas and trims the spaces, so "1, 0,1" gives three
            // strings, and an empty value gives an empty list.
            Assert.Equal(new object[] { "1", "0", "1" }, enable.ConvertToUI());
            Assert.Empty(new PPAttribute("Empty", "").ConvertToUI());
            // The default converter writes each element's text joined by commas, with strings and
            // ints mixed freely.
            Assert.Equal("10,25", enable.ConvertToModel(new List<object> { "10", 25 }, PPAttributeConverter.GetDefaultConverter()).Value);
            // A list of bools is written as 0 and 1, and a single string is stored as it is.
            Assert.Equal("0,1", enable.ConvertToModel(new List<bool> { false, true }).Value);
            Assert.Equal("7", enable.ConvertToModel("7").Value);
            var bools = PPAttributeConverter.GetBoolConverter();
            // The bool converter accepts the text "true" as well as a bool and writes 1 and 0. It
            // reads 1, 0, true and FALSE back as bools whatever the case.
            Assert.Equal("1,0", enable.ConvertToModel(new List<object> { "true", false }, bools).Value);
            Assert.Equal(new object[] { true, false, true, false }, bools.ConvertToUI(new PPAttribute("Enabled", "1,0,true,FALSE")));
            // Text the bool converter cannot read throws FormatException, and a name not in the
            // list throws InvalidOperationException.
            Assert.Throws<FormatException>(() => enable.ConvertToModel("yes", bools));
            Assert.Throws<InvalidOperationException>(() => pps.GetByName("Missing"));
        }
    }

    [Collection("CGate")]
    public class CBusLevelVMTests
    {
        /// <summary>
        /// Empty subclasses supply the GlobalName and UnitConst instances that CBusLevelVM's
        /// constructor takes.
        /// </summary>
        class Names : GlobalName { }
        class Consts : UnitConst { }

        /// <summary>
        /// The host's part: records each request; the GUI add answers AddedLevel, and the add
        /// without GUI makes the level show in the group a moment later.
        /// </summary>
        class Host : ICBusNetworkGlobalDelphiFunctions
        {
            public List<string> Calls = new List<string>();
            public string AddedLevel;
            public CBusGroup Group;
            /// <summary>
            /// Holding the timer in a field keeps it reachable until it fires, since an
            /// unreferenced System.Threading.Timer can be collected before it does.
            /// </summary>
            public Timer Pending;
            public void AddCBusLeveLWithGUI(int hWnd, string project, string network, string app, string group, out string level)
            {
                Calls.Add(string.Join("/", "add", hWnd, project, network, app, group));
                level = AddedLevel;
            }
            public void EditCBusLevelWithGUI(int hWnd, string project, string network, string app, string group, string level)
            {
                Calls.Add(string.Join("/", "edit", hWnd, project, network, app, group, level));
            }
            public bool AddCBusLevelNoGUI(string project, string network, string app, string group, string level)
            {
                Calls.Add(string.Join("/", "create", project, network, app, group, level));
                // The level is added once, 150 ms after the request, on a timer thread.
                Pending = new Timer(_ => Group.Levels.Add(new CBusLevel(Group, level, "New")), null, 150, Timeout.Infinite);
                return true;
            }
            /// <summary>
            /// Members the tests never reach throw, so an unexpected call fails the test.
            /// </summary>
            public void OnCSharpProjectXMLChanged(string projectName) { throw new NotSupportedException(); }
            public void ShowDelphiHelp(string helpId) { throw new NotSupportedException(); }
            public void BarCodeScan(out string serialNumber, out string catalogNumber) { throw new NotSupportedException(); }
        }

        private readonly CBusNetwork _network;

        public CBusLevelVMTests(CGateServerFixture fixture)
        {
            // Opens the shared connection to the fixture's plain port before the network is loaded
            // through it.
            CGateCommunicatorFactory.GetConnection("127.0.0.1", fixture.Port, false);
            _network = new CBusNetwork("HOME", "254", false);
        }

        private static string[] ListNames(CBusLevelVM vm)
        {
            return vm.DataList.Select(x => x.Name).ToArray();
        }

        [Fact]
        public void LevelListFollowsApplicationAndGroup()
        {
            var lighting = _network.FindApplication("56");
            var vm = new CBusLevelVM(lighting, _network.FindGroup("56", "1"), new Host(), new Names(), new Consts());
            // Group 1 of application 56 in the fixture's database holds levels 128 and 255.
            Assert.Equal(new[] { "128", "255" }, ListNames(vm));
            vm.Select("255");
            var lounge = new ComboItem<CBusGroup, string> { Item = _network.FindGroup("56", "2"), Name = "Lounge" };
            // A group change rebuilds the list for the new group, clears the selection and enables
            // the view model.
            vm.RefreshActionSelectorList(this, new PropertyChangedEventArgsWithValue<ComboItem<CBusGroup, string>>("Group", null, lounge));
            Assert.Equal(new[] { "96" }, ListNames(vm));
            Assert.Null(vm.ItemSelected);
            Assert.True(vm.IsEnabled);
            var unused = new ComboItem<CBusGroup, string> { Item = new CBusGroup(lighting, "255", "<Unused>"), Name = "<Unused>" };
            // The <Unused> group disables the view model and leaves it with an empty list.
            vm.RefreshActionSelectorList(this, new PropertyChangedEventArgsWithValue<ComboItem<CBusGroup, string>>("Group", null, unused));
            Assert.False(vm.IsEnabled);
            Assert.Empty(vm.DataList);
            vm.CurrentCBusGroup = lounge.Item;
            // Changing the application drops the current group, even one just set, and empties the
            // list.
            vm.CurrentCBusApplication = _network.FindApplication("202");
            Assert.Null(vm.CurrentCBusGroup);
            Assert.Empty(vm.DataList);
        }

        [Fact]
        public void AddEditAndCreateGoThroughTheHost()
        {
            var kitchen = _network.FindGroup("56", "1");
            var host = new Host { AddedLevel = "255", Group = kitchen };
            var vm = new CBusLevelVM(_network.FindApplication("56"), kitchen, host, new Names(), new Consts());
            // AddDataCmd forwards to the host's GUI add with window handle 0, then selects the
            // level the host returns.
            vm.AddDataCmd.Execute(null);
            Assert.Equal("255", vm.ItemSelected.Item.Address);
            // EditDataCmd passes the selected level, 255, to the host.
            vm.EditDataCmd.Execute(null);
            vm.Select("128");
            // Level 128 exists, so selecting it makes no call. Level 200 does not, so the view
            // model asks the host to create it without GUI. The selection ends on 200 although the
            // host adds it to the group only 150 ms later.
            vm.Select("200");
            Assert.Equal("200", vm.ItemSelected.Item.Address);
            // The recorded calls show, in order, the project, network, application and group
            // passed with each request.
            Assert.Equal(new[] { "add/0/HOME/254/56/1", "edit/0/HOME/254/56/1/255", "create/HOME/254/56/1/200" }, host.Calls);
        }
    }
}
