// Stand-in for the Toolkit, the desktop program that hosts SharpContainer (006) through COM.
// It creates SharkUnitDialogFactory, subscribes to each of its events (prints each and gives the
// host's answer: a new application, group or level address, a barcode and serial, a language),
// calls SaveUnit back after FormSaveUnitEvent, shows transfer progress in its window, and runs the
// factory job named on the command line against C-Gate (the stand-in's TLS port by default).
// What the Toolkit's user would do in a dialog, the "user" part below does: it prints what the
// dialog shows, types the edits given on the command line, presses OK (Cancel when there are no
// edits), and presses OK in message boxes.
//
// Usage: ToolkitHost.exe [--address A] [--port N] [--project P] [--network N] <verb> [args]
//   labels                                  label editor on the whole network
//   labels-group <app> <group> [text]       label editor on a group; sends text as its label
//   labels-level <app> <group> <level> [text]   the same on a level (trigger action selector)
//   unit <unit> [name=value ...]            eDLT unit dialog; the edits are saved through the host
//   global <units> <target> name=value ...  global programming dialog on units "10,11", shown
//                                           modally; the edits are saved to the target unit
//   modal <units>                           global programming dialog shown modally, cancelled
//   transfer <unit> [database]              unit transfer with progress
//   refresh <unit>                          database refresh while the unit dialog is open
//   front <unit>                            bring to front and window handle of the unit dialog
//   exception                               exception report from an exception in a window event
//   find-toolkit                            look for the Toolkit's main window
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using CBusLogicModel;
using eDLT;
using LabelEditor;
using SharpCGateCommunicator;
using SharpContainer;

namespace ToolkitHost
{
    public static class Program
    {
        // The host's answers to the requests the dialogs forward.
        private const string NewApplication = "203";
        private const string NewGroup = "7";
        private const string NewLevel = "64";
        private const string Barcode = "EDLT-8W";
        private const string Serial = "000A1C99";
        private const string NewLanguage = "1";

        private static string address = "127.0.0.1";
        private static string port = "20123";
        private static string project = "HOME";
        private static string network = "254";
        private static string verb;
        private static List<string> arguments;
        private static readonly List<KeyValuePair<string, string>> Edits = new List<KeyValuePair<string, string>>();
        private static readonly HashSet<Form> Handled = new HashSet<Form>();
        private static SharkUnitDialogFactory factory;
        private static HostWindow host;
        private static string caption;
        private static string saveTarget;
        private static int exitCode;

        [STAThread]
        public static int Main(string[] args)
        {
            arguments = new List<string>();
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--address" && i + 1 < args.Length) address = args[++i];
                else if (args[i] == "--port" && i + 1 < args.Length) port = args[++i];
                else if (args[i] == "--project" && i + 1 < args.Length) project = args[++i];
                else if (args[i] == "--network" && i + 1 < args.Length) network = args[++i];
                else if (verb == null) verb = args[i];
                else if (args[i].Contains("=")) Edits.Add(new KeyValuePair<string, string>(args[i].Substring(0, args[i].IndexOf('=')), args[i].Substring(args[i].IndexOf('=') + 1)));
                else arguments.Add(args[i]);
            }
            if (verb == null)
            {
                Console.WriteLine("Usage: ToolkitHost.exe [--address A] [--port N] [--project P] [--network N] <verb> [args]; verbs: labels, labels-group, labels-level, unit, global, modal, transfer, refresh, front, exception, find-toolkit");
                return 2;
            }

            // The factory comes first: it takes over unhandled exceptions before any window exists.
            factory = new SharkUnitDialogFactory();
            Subscribe();
            host = new HostWindow();
            host.Shown += (s, e) => host.BeginInvoke(new MethodInvoker(RunVerb));
            var user = new Timer { Interval = 200 };
            user.Tick += (s, e) => User();
            user.Start();
            Application.Run(host);
            user.Stop();

            if (exitCode == 0 && Edits.Count > 0 && (verb == "unit" || verb == "global"))
                PrintHeldValues(verb == "unit" ? arguments[0] : saveTarget);
            return exitCode;
        }

        #region Jobs

        private static void RunVerb()
        {
            try
            {
                switch (verb)
                {
                    case "labels":
                        factory.CreateLabelDialog(project, network, address, port, host.Handle);
                        Finish(0);
                        break;
                    case "labels-group":
                        factory.CreateLabelDialog(project, network, arguments[0], arguments[1], address, port, host.Handle);
                        Finish(0);
                        break;
                    case "labels-level":
                        factory.CreateLabelDialog(project, network, arguments[0], arguments[1], arguments[2], address, port, host.Handle);
                        Finish(0);
                        break;
                    case "unit":
                    case "refresh":
                    case "front":
                        caption = "eDLT Unit " + arguments[0];
                        var handle = factory.CreateUnitDialog(project, network, arguments[0], true, address, port, caption, false, host.Handle);
                        Console.WriteLine("CreateUnitDialog: window handle {0}", handle);
                        // The dialog shows when FormUnitLoadedReady comes; FormClosedEvent ends the job.
                        if (handle == IntPtr.Zero) Finish(1);
                        break;
                    case "global":
                    case "modal":
                        caption = "eDLT Global Programming";
                        saveTarget = verb == "global" ? arguments[1] : null;
                        var dialog = factory.CreateUnitsDialogWithDefault(project, network, arguments[0], true, address, port, caption, host.Handle);
                        Console.WriteLine("CreateUnitsDialogWithDefault: window handle {0}", dialog);
                        if (dialog == IntPtr.Zero)
                        {
                            Finish(1);
                            break;
                        }
                        Console.WriteLine("ShowUnitDialogByFormText: shown modally over the host window");
                        factory.ShowUnitDialogByFormText(caption, host.Handle);
                        Finish(0);
                        break;
                    case "transfer":
                        var database = arguments.Count > 1 && arguments[1] == "database";
                        // TransferUnit is given the address and port but talks through the model's
                        // current connection, which the Toolkit has from its earlier dialogs.
                        CGateCommunicatorFactory.GetConnection(address, int.Parse(port, CultureInfo.InvariantCulture), true);
                        factory.TransferUnit(project, network, arguments[0], database, address, port);
                        Finish(0);
                        break;
                    case "exception":
                        // The factory's TriggerCSharpException throws inside the host window's
                        // paint, a WinForms event, where the factory's handler takes it.
                        host.ThrowOnPaint(factory.TriggerCSharpException);
                        break;
                    case "find-toolkit":
                        Console.WriteLine("FindToolkit: {0}", SharkUnitDialogFactory.FindToolkit());
                        Finish(0);
                        break;
                    default:
                        Console.WriteLine("Unknown verb {0}", verb);
                        Finish(2);
                        break;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                Console.WriteLine("Missing arguments for {0}", verb);
                Finish(2);
            }
        }

        private static void Finish(int code)
        {
            exitCode = Math.Max(exitCode, code);
            host.BeginInvoke(new MethodInvoker(host.Close));
        }

        // The values C-Gate holds after the save.
        private static void PrintHeldValues(string unit)
        {
            var connection = CGateCommunicatorFactory.Connection;
            foreach (var edit in Edits)
            {
                var result = connection.Get("//" + project + "/" + network + "/p/" + unit, edit.Key);
                string value;
                result.Dict.TryGetValue(edit.Key, out value);
                Console.WriteLine("C-Gate now holds //{0}/{1}/p/{2} {3}={4}", project, network, unit, edit.Key, value);
            }
        }

        #endregion

        #region The factory's events

        private static void Subscribe()
        {
            factory.FormClosedEvent += () =>
            {
                Console.WriteLine("FormClosedEvent");
                if (verb == "unit" || verb == "refresh" || verb == "front") Finish(0);
            };
            factory.FormSaveUnitEvent += b =>
            {
                Console.WriteLine("FormSaveUnitEvent({0})", b);
                if (saveTarget != null)
                {
                    Console.WriteLine("  host: SaveUnitForGlobalProgramming(\"{0}\", \"{1}\")", caption, saveTarget);
                    factory.SaveUnitForGlobalProgramming(caption, saveTarget);
                }
                else
                {
                    Console.WriteLine("  host: SaveUnit(\"{0}\", database: true, physical: true, saveUnit: false)", caption);
                    factory.SaveUnit(caption, true, true, false);
                }
            };
            factory.FormUnitLoadedReady += handle =>
            {
                Console.WriteLine("FormUnitLoadedReady({0})", handle);
                if (handle == (IntPtr)(-100))
                {
                    Finish(1);
                    return;
                }
                if (verb == "front")
                {
                    Console.WriteLine("  host: BringToFront(\"{0}\") = {1}", caption, factory.BringToFront(caption));
                    Console.WriteLine("  host: ReturnWindowHandle(\"{0}\") = {1}", caption, factory.ReturnWindowHandle(caption));
                }
                else if (verb == "refresh")
                {
                    Console.WriteLine("  host: UpdateDatabase()");
                    factory.UpdateDatabase();
                }
            };
            factory.NetworkRefreshEvent += () => Console.WriteLine("NetworkRefreshEvent: the networks reload from C-Gate");
            factory.AddSharpApplicationEvent += (string app, out string newApp) =>
            {
                newApp = NewApplication;
                Console.WriteLine("AddSharpApplicationEvent({0}) -> {1}", app, newApp);
            };
            factory.EditSharpApplicationEvent += app => Console.WriteLine("EditSharpApplicationEvent({0})", app);
            factory.AddSharpGroupEvent += (string app, string group, out string newGroup) =>
            {
                newGroup = NewGroup;
                Console.WriteLine("AddSharpGroupEvent({0}, {1}) -> {2}", app, group, newGroup);
            };
            factory.EditSharpGroupEvent += (app, group) => Console.WriteLine("EditSharpGroupEvent({0}, {1})", app, group);
            factory.AddSharpLevelEvent += (string app, string group, string level, out string newLevel) =>
            {
                newLevel = NewLevel;
                Console.WriteLine("AddSharpLevelEvent({0}, {1}, {2}) -> {3}", app, group, level, newLevel);
            };
            factory.EditSharpLevelEvent += (app, group, level) => Console.WriteLine("EditSharpLevelEvent({0}, {1}, {2})", app, group, level);
            factory.DynamicLabels += (app, group, level, flavour, language) =>
                Console.WriteLine("DynamicLabels({0}, {1}, {2}, {3}, {4})", app, group, level, flavour, language);
            factory.DynamicLabelsHidden += (app, group, level, flavour, language) =>
                Console.WriteLine("DynamicLabelsHidden({0}, {1}, {2}, {3}, {4})", app, group, level, flavour, language);
            factory.DynamicLabelsWithoutText += (app, group, flavour, language) =>
                Console.WriteLine("DynamicLabelsWithoutText({0}, {1}, {2}, {3})", app, group, flavour, language);
            factory.ShowHelp += id => Console.WriteLine("ShowHelp({0})", id);
            factory.ScanBarcodeEvent += (out string barcode, out string serial) =>
            {
                barcode = Barcode;
                serial = Serial;
                Console.WriteLine("ScanBarcodeEvent -> {0}, {1}", barcode, serial);
            };
            factory.SetDefaultLanguage += language => Console.WriteLine("SetDefaultLanguage({0})", language);
            factory.AddLanguage += (out string language) =>
            {
                language = NewLanguage;
                Console.WriteLine("AddLanguage -> {0}", language);
            };
            factory.BringToFrontEvent += id => Console.WriteLine("BringToFrontEvent({0})", id);
            factory.ExceptionNotification += report =>
            {
                Console.WriteLine("ExceptionNotification:\n{0}", report);
                if (verb == "exception") Finish(0);
            };
            factory.ShowTransferProgress += (progress, message) =>
            {
                Console.WriteLine("ShowTransferProgress({0}, \"{1}\")", progress, message);
                host.ShowProgress(progress, message);
            };
            factory.CloseTransferProgress += () =>
            {
                Console.WriteLine("CloseTransferProgress");
                host.ShowProgress("0", "Transfer finished");
            };
        }

        #endregion

        #region The user

        // Acts on each dialog once it shows: message boxes, the unit dialog and the label editor.
        private static void User()
        {
            foreach (var form in Application.OpenForms.Cast<Form>().ToArray())
            {
                if (Handled.Contains(form) || form.IsDisposed || !form.Visible) continue;
                if (form.GetType().FullName.Contains("MessageBox"))
                {
                    Handled.Add(form);
                    Console.WriteLine("user: message box \"{0}\": OK", form.Text);
                    var box = form;
                    MethodInvoker pressOk = () =>
                    {
                        var ok = box.Controls.OfType<Button>().FirstOrDefault();
                        if (ok != null) ok.PerformClick();
                        else box.Close();
                    };
                    if (box.InvokeRequired) box.BeginInvoke(pressOk);
                    else pressOk();
                }
                else if (form is FrmBaseUnit && form.Enabled)
                {
                    Handled.Add(form);
                    UseUnitDialog(form);
                }
                else if (form is LabelsMain)
                {
                    Handled.Add(form);
                    UseLabelEditor(form);
                }
            }
        }

        private static void UseUnitDialog(Form form)
        {
            var grid = (DataGridView)form.Controls.Find("gridParameters", true)[0];
            Console.WriteLine("user: the dialog \"{0}\" shows", form.Text);
            foreach (DataGridViewRow row in grid.Rows)
                Console.WriteLine("  {0} = {1}", row.Cells[0].Value, row.Cells[1].Value);
            foreach (var edit in Edits)
            {
                var row = grid.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => Convert.ToString(r.Cells[0].Value) == edit.Key);
                if (row == null)
                {
                    Console.WriteLine("user: no parameter {0}", edit.Key);
                    continue;
                }
                Console.WriteLine("user: types {0} = {1}", edit.Key, edit.Value);
                row.Cells[1].Value = edit.Value;
            }
            var button = Edits.Count > 0 ? "btnOK" : "btnCancel";
            Console.WriteLine("user: presses {0}", Edits.Count > 0 ? "OK" : "Cancel");
            ((Button)form.Controls.Find(button, true)[0]).PerformClick();
        }

        private static void UseLabelEditor(Form form)
        {
            var grid = (DataGridView)form.Controls.Find("gridLabels", true)[0];
            Console.WriteLine("user: the label editor \"{0}\" shows (application, group, level, text)", form.Text);
            foreach (DataGridViewRow row in grid.Rows)
                Console.WriteLine("  {0}{1} {2} {3} \"{4}\"", row == grid.CurrentRow ? "> " : "  ", row.Cells[0].Value, row.Cells[1].Value, row.Cells[2].Value, row.Cells[3].Value);
            var levels = verb == "labels-level" ? 3 : 2;
            if (verb != "labels" && arguments.Count > levels && grid.CurrentRow != null)
            {
                var text = string.Join(" ", arguments.Skip(levels));
                Console.WriteLine("user: types \"{0}\" and presses Send Label", text);
                grid.CurrentRow.Cells[3].Value = text;
                ((Button)form.Controls.Find("btnSend", true)[0]).PerformClick();
                Console.WriteLine("user: the editor says \"{0}\"", form.Controls.Find("lblStatus", true)[0].Text);
            }
            Console.WriteLine("user: presses Close");
            ((Button)form.Controls.Find("btnClose", true)[0]).PerformClick();
        }

        #endregion
    }

    /// <summary>
    /// The host's main window: the owner of the dialogs and the transfer progress display.
    /// </summary>
    public class HostWindow : Form
    {
        private readonly ProgressBar progressBar;
        private readonly Label progressLabel;
        private Action throwOnPaint;

        public HostWindow()
        {
            Text = "Toolkit (stand-in)";
            ClientSize = new Size(360, 60);
            progressBar = new ProgressBar { Dock = DockStyle.Top, Minimum = 0, Maximum = 100 };
            progressLabel = new Label { Dock = DockStyle.Fill };
            Controls.Add(progressLabel);
            Controls.Add(progressBar);
            Paint += (s, e) =>
            {
                var action = throwOnPaint;
                throwOnPaint = null;
                if (action != null) action();
            };
        }

        public void ShowProgress(string progress, string message)
        {
            int value;
            int.TryParse(progress, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
            progressBar.Value = Math.Max(0, Math.Min(100, value));
            progressLabel.Text = message;
        }

        public void ThrowOnPaint(Action action)
        {
            throwOnPaint = action;
            Invalidate();
        }
    }
}
