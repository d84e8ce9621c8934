/*
 * Drives SharkUnitDialogFactory the way its host would. It opens unit, global-programming,
 * transfer and label dialogs against the CGateServerFixture server, does the user's part on the
 * dialogs' own controls, and checks what the server holds afterwards. Every job runs inside
 * OnUiThread on an STA thread. PumpUntil waits for asynchronous loading by pumping that thread's
 * messages, AsUser queues the user's actions before a call that blocks on a modal dialog, and
 * BoxCloser closes a message box from a background thread. Private factory state is read by
 * reflection, and checks against the server run after the UI thread has finished.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CBusLogicModel;
using eDLT;
using LabelEditor;
using SharpContainer;
using Xunit;

namespace FrontEnd.Tests
{
    /// <summary>
    /// SharkUnitDialogFactory's jobs against the C-Gate stand-in, as the Toolkit drives them; the
    /// user's clicks are done on the dialogs' own controls. Needs an X display (xvfb-run).
    /// </summary>
    [Collection("CGate")]
    public class SharpContainerTests
    {
        private readonly CGateServerFixture fixture;
        /// <summary>
        /// The fixture's TLS port as invariant text, the form the factory's methods take it in.
        /// </summary>
        private readonly string port;

        public SharpContainerTests(CGateServerFixture fixture)
        {
            this.fixture = fixture;
            port = fixture.TlsPort.ToString(CultureInfo.InvariantCulture);
        }

        #region Jobs

        [Fact]
        public void UnitDialog_LoadsShowsAndSavesThroughTheHost()
        {
            OnUiThread(() =>
            {
                var factory = new SharkUnitDialogFactory();
                var loaded = IntPtr.Zero;
                var closed = false;
                factory.FormUnitLoadedReady += h => loaded = h;
                // The factory raises FormSaveUnitEvent when the dialog saves, and the host answers
                // by calling SaveUnit back for the same caption.
                factory.FormSaveUnitEvent += b => factory.SaveUnit("Unit 10", true, true, false);
                factory.FormClosedEvent += () => closed = true;

                var handle = factory.CreateUnitDialog("HOME", "254", "10", true, "127.0.0.1", port, "Unit 10", false, IntPtr.Zero);
                // The dialog loads asynchronously, and FormUnitLoadedReady carries its window
                // handle, which must equal the handle CreateUnitDialog returned.
                PumpUntil(() => loaded != IntPtr.Zero);
                Assert.Equal(handle, loaded);
                var form = factory.UnitForms[0];
                Assert.True(form.Visible);
                Assert.Contains("Unit 10", Captions());

                // Editing the cell and pressing OK goes through the save handler and then closes
                // the dialog. Closing removes its caption from the shared list and its entry from
                // UnitForms.
                Cell(form, "PartName").Value = "DINING";
                Click(form, "btnOK");
                PumpUntil(() => closed);
                Assert.DoesNotContain("Unit 10", Captions());
                Assert.Empty(factory.UnitForms);
            });
            // Read from the server after the UI thread has ended, to confirm the save reached it.
            Assert.Equal("DINING", Held("10", "PartName"));
        }

        [Fact]
        public void GlobalProgramming_ShownModally_SavesTheEditedSettingToTheNamedUnit()
        {
            OnUiThread(() =>
            {
                var factory = new SharkUnitDialogFactory();
                // The save handler names unit 11, so of the two units the dialog was opened for,
                // only that one takes the edited value.
                factory.FormSaveUnitEvent += b => factory.SaveUnitForGlobalProgramming("Global", "11");
                // A non-zero handle means the dialog for units 10 and 11 was created and put in
                // UnitForms.
                Assert.NotEqual(IntPtr.Zero, factory.CreateUnitsDialogWithDefault("HOME", "254", "10,11", true, "127.0.0.1", port, "Global", IntPtr.Zero));
                var form = factory.UnitForms[0];
                // The user's part is queued before ShowUnitDialogByFormText, which shows the
                // dialog modally and returns only after OK closes it.
                AsUser(() => form.Visible && form.Enabled, () =>
                {
                    Cell(form, "BacklightLevel").Value = "77";
                    Click(form, "btnOK");
                });
                factory.ShowUnitDialogByFormText("Global", IntPtr.Zero);
            });
            Assert.Equal("77", Held("11", "BacklightLevel"));
            Assert.NotEqual("77", Held("10", "BacklightLevel"));
        }

        [Fact]
        public void Transfer_ReportsRisingProgress_WarnsOfOldFirmware_ClosesAndSavesTheLabels()
        {
            CGateCommunicatorFactory.GetConnection("127.0.0.1", fixture.TlsPort, true);
            var progress = new List<int>();
            var closed = false;
            BoxCloser warning = null;
            // Clearing the stored labels leaves the assertion below with only the labels this
            // transfer sends.
            fixture.Server.Labels.Clear();
            OnUiThread(() =>
            {
                var factory = new SharkUnitDialogFactory();
                factory.ShowTransferProgress += (p, m) => progress.Add(int.Parse(p, CultureInfo.InvariantCulture));
                factory.CloseTransferProgress += () => closed = true;
                // The closer starts before TransferUnit because the warning box appears while the
                // transfer runs on this thread.
                warning = new BoxCloser("Critical Update Available");
                factory.TransferUnit("HOME", "254", "10", true, "127.0.0.1", port);
            });
            // Both the warning and the end of the progress were seen before TransferUnit returned.
            Assert.True(warning.Seen);
            Assert.True(closed);
            // The database unit's DLT labels: its keys show groups 1, 2, 4 and 5 of lighting.
            Assert.Equal(new[] { "LIGHTING/1/0/F1", "LIGHTING/2/0/F1", "LIGHTING/4/0/F1", "LIGHTING/5/0/F1" }, fixture.Server.Labels.Keys.OrderBy(k => k));
            // The progress values must never go down, and must have risen between the first report
            // and the last.
            Assert.Equal(progress.OrderBy(p => p), progress);
            Assert.True(progress.Last() > progress.First());
        }

        [Fact]
        public void UpdateDatabase_RefreshesTheOpenNetworks()
        {
            OnUiThread(() =>
            {
                var factory = new SharkUnitDialogFactory();
                var loaded = false;
                factory.FormUnitLoadedReady += h => loaded = true;
                factory.CreateUnitDialog("HOME", "254", "10", true, "127.0.0.1", port, "Unit 10", false, IntPtr.Zero);
                PumpUntil(() => loaded);
                var network = Networks(factory)[0];
                // Group 12 is added on the server directly, so the loaded network cannot see it
                // until UpdateDatabase refreshes the open networks.
                Assert.Equal(SharpCGateCommunicator.ResultStatus.Succ, CGateCommunicatorFactory.Connection.DBAdd("//HOME/254/56/12").Status);
                Assert.Null(network.FindGroup("56", "12"));

                factory.UpdateDatabase();
                Assert.NotNull(network.FindGroup("56", "12"));
                factory.CloseDialog("Unit 10");
                // The closed dialog's disposed network is no longer refreshed.
                Assert.Null(typeof(SharkUnitDialogFactory).GetField("NetworkRefreshEvent", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(factory));
            });
        }

        /// <summary>
        /// A level of "-1" stands for a label without a level and shows as an empty third column.
        /// Each case's label must end up on the server under the key given.
        /// </summary>
        [Theory]
        [InlineData("56", "1", "-1", "Kitchen lamps", "LIGHTING/1/0/F1")]
        [InlineData("202", "1", "2", "Nuit \u263E", "TRIGGER/1/0/F1")]
        public void LabelEditor_SendsTheLabelOfTheRowItOpensOn(string app, string group, string level, string text, string key)
        {
            OnUiThread(() =>
            {
                var factory = new SharkUnitDialogFactory();
                // CreateLabelDialog shows the editor modally, so the user's part is queued first
                // and runs once a visible LabelsMain exists.
                AsUser(() => OpenForm<LabelsMain>() != null, () =>
                {
                    var editor = OpenForm<LabelsMain>();
                    var row = ((DataGridView)editor.Controls.Find("gridLabels", true)[0]).CurrentRow;
                    // The editor opens with its current row on the requested application, group
                    // and level.
                    Assert.Equal(new[] { app, group, level == "-1" ? "" : level }, row.Cells.Cast<DataGridViewCell>().Take(3).Select(c => (string)c.Value));
                    row.Cells[3].Value = text;
                    Click(editor, "btnSend");
                    Click(editor, "btnClose");
                });
                factory.CreateLabelDialog("HOME", "254", app, group, level, "127.0.0.1", port, IntPtr.Zero);
            });
            // The label text, non-ASCII characters included, is stored as it was sent.
            Assert.Equal(text, fixture.Server.Labels[key]);
        }

        [Fact]
        public void ForwardedRequests_HandTheHostsAnswerBack()
        {
            OnUiThread(() =>
            {
                var factory = new SharkUnitDialogFactory();
                var loaded = false;
                factory.FormUnitLoadedReady += h => loaded = true;
                // The host's answers to the forwarded add and scan requests, handed back through
                // out parameters.
                factory.AddSharpApplicationEvent += (string a, out string n) => n = "203";
                factory.AddSharpGroupEvent += (string a, string g, out string n) => n = a + "-" + g + "-new";
                factory.AddSharpLevelEvent += (string a, string g, string l, out string n) => n = "64";
                factory.ScanBarcodeEvent += (out string barcode, out string serial) =>
                {
                    barcode = "EDLT-8W";
                    serial = "000A1C99";
                };
                // Counts the host's language requests for the check at the end.
                var languageAsked = 0;
                factory.AddLanguage += (out string language) =>
                {
                    languageAsked++;
                    language = "3";
                };
                factory.CreateUnitDialog("HOME", "254", "10", true, "127.0.0.1", port, "Unit 10", false, IntPtr.Zero);
                PumpUntil(() => loaded);
                var form = factory.UnitForms[0];
                var menu = ((DataGridView)form.Controls.Find("gridParameters", true)[0]).ContextMenuStrip;

                Select(form, "Application");
                // The first context-menu item on the Application row asks the host for a new
                // application, the third on a group row asks for a new group, and the answer lands
                // in the selected cell.
                menu.Items[0].PerformClick();
                Assert.Equal("203", Cell(form, "Application").Value);
                Select(form, "Key2GroupAddress");
                menu.Items[2].PerformClick();
                Assert.Equal("203-2-new", Cell(form, "Key2GroupAddress").Value);
                // OnKeyDown is non-public, so F10 is delivered by reflection. It triggers the
                // barcode scan, which fills the catalog and serial numbers.
                typeof(FrmBaseUnit).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { new KeyEventArgs(Keys.F10) });
                Assert.Equal("EDLT-8W", Cell(form, "CatalogNumber").Value);
                Assert.Equal("000A1C99", Cell(form, "SerialNumber").Value);
                var network = Networks(factory)[0];
                // RequestAddLevel hands the host's answer back unchanged.
                Assert.Equal("64", network.RequestAddLevel("56", "1", "128"));
                // A label dialog on the same, cached network: the host is still asked once.
                AsUser(() => OpenForm<LabelsMain>() != null, () => Click(OpenForm<LabelsMain>(), "btnClose"));
                factory.CreateLabelDialog("HOME", "254", "56", "1", "127.0.0.1", port, IntPtr.Zero);
                Assert.Equal("3", network.RequestAddLanguage());
                Assert.Equal(1, languageAsked);
                factory.CloseDialog("Unit 10");
            });
        }

        [Fact]
        public void ExceptionInAWindowEvent_ReachesExceptionNotification()
        {
            OnUiThread(() =>
            {
                var factory = new SharkUnitDialogFactory();
                string report = null;
                // ExceptionNotification receives a text report of the exception, and the assertion
                // needs only the throwing method's name in it.
                factory.ExceptionNotification += r => report = r;
                var thrown = false;
                var window = new Form();
                window.Paint += (s, e) =>
                {
                    // The flag limits the throw to the first paint, since the window can be
                    // painted again.
                    if (thrown) return;
                    thrown = true;
                    factory.TriggerCSharpException();
                };
                window.Show();
                // Invalidate queues a paint, which PumpUntil then dispatches, so the exception is
                // raised inside a window event on this thread.
                window.Invalidate();
                PumpUntil(() => report != null);
                window.Close();
                Assert.Contains("TriggerCSharpException", report);
            });
        }

        #endregion

        #region Rules

        [Theory]
        [InlineData(1, 3, 9, true)]
        [InlineData(1, 4, 0, false)]
        [InlineData(0, 9, 9, true)]
        [InlineData(2, 0, 0, false)]
        public void NewerBuildInFw_ComparesFieldByField(int major, int minor, int sub, bool newer)
        {
            // NewerBuildInFw is non-public and compares BuildInFwVer with the given major, minor
            // and sub numbers. The cases expect major to decide before minor and minor before sub:
            // 0.9.9 counts as older and 2.0.0 does not, whatever the lower fields.
            var method = typeof(SharkUnitDialogFactory).GetMethod("NewerBuildInFw", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(newer, method.Invoke(new SharkUnitDialogFactory(), new object[] { MelmeDex.ALRELORFwUpdate.BuildInFwVer, major, minor, sub }));
        }

        [Fact]
        public void BadPortNumber_ShowsFatalErrorAndOpensNothing()
        {
            OnUiThread(() =>
            {
                var factory = new SharkUnitDialogFactory();
                // A port that is not a number makes CreateUnitDialog show a Fatal Error box, which
                // the closer dismisses, and return a zero handle without keeping any dialog.
                var box = new BoxCloser("Fatal Error");
                Assert.Equal(IntPtr.Zero, factory.CreateUnitDialog("HOME", "254", "10", true, "127.0.0.1", "20x23", "Unit 10", false, IntPtr.Zero));
                Assert.True(box.Seen);
                Assert.Empty(factory.UnitForms);
            });
        }

        [Fact]
        public void FindForm_MatchesTheCaption_ElseTheFirstForm()
        {
            CGateCommunicatorFactory.GetConnection("127.0.0.1", fixture.TlsPort, true);
            OnUiThread(() =>
            {
                var factory = new SharkUnitDialogFactory();
                // With no forms there is no handle to return.
                Assert.Equal(IntPtr.Zero, factory.ReturnWindowHandle("B"));
                var network = new CBusNetwork("HOME", "254", false);
                var a = new FrmBaseUnit(network, "HOME", "10", "", true, "A", false, false, IntPtr.Zero);
                var b = new FrmBaseUnit(network, "HOME", "11", "", true, "B", false, false, IntPtr.Zero);
                factory.UnitForms.Add(a);
                factory.UnitForms.Add(b);
                Assert.Equal(b.Handle, factory.ReturnWindowHandle("B"));
                // No form has caption C, so the first form's handle is returned.
                Assert.Equal(a.Handle, factory.ReturnWindowHandle("C"));
                // These forms were never shown or closed, so they are disposed here.
                a.Dispose();
                b.Dispose();
            });
        }

        #endregion

        #region Helpers

        // Runs the body on a thread of its own, which pumps its own messages.
        private static void OnUiThread(Action body)
        {
            // The worker sets this, and it is read only after Join, which orders the write before
            // the read.
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    body();
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            // Windows Forms controls and modal dialogs need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // A thread still running after 90 s fails the test. Otherwise its exception is
            // rethrown here, wrapped, so xUnit reports it on the test thread.
            Assert.True(thread.Join(TimeSpan.FromSeconds(90)), "the UI thread did not finish");
            if (error != null) throw new TargetInvocationException(error);
        }

        private static void PumpUntil(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "timed out");
                // DoEvents dispatches the calling thread's queued messages, which is how
                // asynchronous loading and paint events run while the test waits.
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        // The user's part in a modal dialog: runs once ready() holds, from this thread's message loop.
        private static void AsUser(Func<bool> ready, Action act)
        {
            // A Windows Forms timer ticks through the message loop of the thread that made it, so
            // it keeps firing inside a modal dialog's loop started later on the same thread.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                if (!ready()) return;
                // Stopping before act limits the action to one run, even if act itself opens
                // another modal loop.
                timer.Stop();
                act();
            };
            timer.Start();
        }

        // The user's part for a message box shown on any thread: closes it once it shows.
        private sealed class BoxCloser
        {
            /// <summary>
            /// Volatile because the polling thread writes it while the test thread reads it.
            /// </summary>
            public volatile bool Seen;

            public BoxCloser(string caption)
            {
                new Thread(() =>
                {
                    var watch = Stopwatch.StartNew();
                    while (!Seen && watch.Elapsed < TimeSpan.FromSeconds(30))
                    {
                        // Application.OpenForms is read from this background thread. The box is
                        // closed through BeginInvoke, so Close runs on the thread that owns it.
                        var box = OpenForms().FirstOrDefault(f => f.Text == caption && f.Visible);
                        if (box != null)
                        {
                            Seen = true;
                            box.BeginInvoke(new MethodInvoker(box.Close));
                        }
                        Thread.Sleep(50);
                    }
                }) { IsBackground = true }.Start();
            }
        }

        private static Form[] OpenForms()
        {
            // Reading OpenForms while another thread opens or closes a form can throw, and the
            // empty array then makes the caller poll again.
            try
            {
                return Application.OpenForms.Cast<Form>().ToArray();
            }
            catch (InvalidOperationException)
            {
                return new Form[0];
            }
        }

        private static T OpenForm<T>() where T : Form
        {
            return OpenForms().OfType<T>().FirstOrDefault(f => f.Visible);
        }

        private static DataGridViewCell Cell(Form form, string parameter)
        {
            var grid = (DataGridView)form.Controls.Find("gridParameters", true)[0];
            // Parameter rows hold the name in column 0 and the value in column 1, and First throws
            // when no row has the name.
            return grid.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[0].Value == parameter).Cells[1];
        }

        private static void Select(Form form, string parameter)
        {
            var cell = Cell(form, parameter);
            // Makes the cell current, as a user's click would, before a context-menu item is
            // clicked.
            cell.DataGridView.CurrentCell = cell;
        }

        private static void Click(Form form, string button)
        {
            ((Button)form.Controls.Find(button, true)[0]).PerformClick();
        }

        private static List<string> Captions()
        {
            // Reads the factory's private static OpenedUnitCaptions list, which every factory
            // instance shares because it is static.
            return (List<string>)typeof(SharkUnitDialogFactory).GetField("OpenedUnitCaptions", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        private static List<CBusNetwork> Networks(SharkUnitDialogFactory factory)
        {
            // Reads the private per-factory list of networks. The tests take its first entry as
            // the network of the dialog they opened.
            return (List<CBusNetwork>)typeof(SharkUnitDialogFactory).GetField("loadedCBusNetworks", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(factory);
        }

        // The value C-Gate holds for a unit's parameter.
        private static string Held(string unit, string parameter)
        {
            string value;
            // Asks the server for the parameter of unit //HOME/254/p/<unit>. A parameter missing
            // from the answer leaves the value null.
            CGateCommunicatorFactory.Connection.Get("//HOME/254/p/" + unit, parameter).Dict.TryGetValue(parameter, out value);
            return value;
        }

        #endregion
    }
}
