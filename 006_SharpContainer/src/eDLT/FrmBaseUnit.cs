using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CBusLogicModel;
using CBusLogicModel.Units.EDLT;
using GlobalCommon;
using SharpLogger;

namespace eDLT
{
    public delegate void UnitDialogHandlerReturnTwoString(out string barcode, out string serial);

    /// <summary>
    /// The eDLT unit dialog: the loaded unit's programming parameters (name and value) in a grid,
    /// editable unless the dialog is read-only. In global programming mode it loads every unit of
    /// the address list, shows the first one's values, and saves the values edited here to the
    /// unit the host names.
    /// </summary>
    public class FrmBaseUnit : Form
    {
        #region Fields

        private const string HelpId = "eDLT";
        // Variant (flavour) of the labels the dynamic-label requests ask for.
        private const string LabelVariant = "1";

        private readonly CBusNetwork network;
        private readonly string projectName;
        private readonly string progName;
        private readonly bool databaseUnit;
        private readonly bool readOnlyMode;
        private readonly List<string> unitAddresses;
        private readonly List<EDLTUnit> units = new List<EDLTUnit>();
        // Parameters whose value was edited in this dialog: the settings global programming saves.
        private readonly HashSet<string> editedParameters = new HashSet<string>();
        private readonly DataGridView grid;
        private readonly ContextMenuStrip objectMenu;
        private Form progressForm;
        private System.Windows.Forms.Timer progressTimer;
        private Thread loadThread;
        private volatile bool loadSucceeded;
        private bool drawingSuspended;

        #endregion

        #region Events

        public event Action<IntPtr> unitLoadReady;
        public event Action<string> closeDialog;
        public event Action<bool> saveUnitDialogRequest;
        public event UnitDialogHandlerReturnTwoString scanBarCodeDialogRequest;
        public event Action<string> BringToFrontRequest;
        public event Action<string> ExceptionNotification;

        #endregion

        #region Construction

        /// <param name="unitAddress">the unit's address; in global programming mode a list separated by commas</param>
        /// <param name="progName">name of C-Gate's programming session; empty: the unit's own</param>
        /// <param name="hwnd">the host's window; the factory reparents this form into it</param>
        public FrmBaseUnit(CBusNetwork network, string projectName, string unitAddress, string progName, bool databaseUnit,
            string unitCaption, bool readOnlyMode, bool globalProgramming, IntPtr hwnd)
        {
            this.network = network;
            this.projectName = projectName;
            this.progName = progName;
            this.databaseUnit = databaseUnit;
            this.readOnlyMode = readOnlyMode;
            unitAddresses = (unitAddress ?? string.Empty).Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            UnitCaption = unitCaption;
            GlobalProgrammingMode = globalProgramming;

            Text = unitCaption;
            ClientSize = new Size(420, 360);
            StartPosition = FormStartPosition.CenterScreen;
            KeyPreview = true;
            // A global programming dialog is shown inside a container window (ShowUnitDialogByFormText).
            TopLevel = !globalProgramming;

            grid = new DataGridView
            {
                Name = "gridParameters",
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                ReadOnly = readOnlyMode
            };
            grid.Columns.Add("Parameter", "Parameter");
            grid.Columns.Add("Value", "Value");
            grid.Columns[0].ReadOnly = true;
            grid.CellValueChanged += GridOnCellValueChanged;
            grid.CellMouseDown += GridOnCellMouseDown;

            objectMenu = new ContextMenuStrip();
            objectMenu.Items.Add("Add Application...", null, (s, e) => Guarded(() => AddObject(0)));
            objectMenu.Items.Add("Edit Application...", null, (s, e) => Guarded(() => EditObject(0)));
            objectMenu.Items.Add("Add Group...", null, (s, e) => Guarded(() => AddObject(1)));
            objectMenu.Items.Add("Edit Group...", null, (s, e) => Guarded(() => EditObject(1)));
            objectMenu.Items.Add("Add Level...", null, (s, e) => Guarded(() => AddObject(2)));
            objectMenu.Items.Add("Edit Level...", null, (s, e) => Guarded(() => EditObject(2)));
            objectMenu.Items.Add("Dynamic Label...", null, (s, e) => Guarded(() => DynamicLabel(0)));
            objectMenu.Items.Add("Hidden Dynamic Label...", null, (s, e) => Guarded(() => DynamicLabel(1)));
            objectMenu.Items.Add("Dynamic Label Without Text...", null, (s, e) => Guarded(() => DynamicLabel(2)));
            objectMenu.Opening += ObjectMenuOnOpening;
            grid.ContextMenuStrip = objectMenu;

            var okButton = new Button { Name = "btnOK", Text = "OK", Anchor = AnchorStyles.Right | AnchorStyles.Top, Enabled = !readOnlyMode };
            var cancelButton = new Button { Name = "btnCancel", Text = "Cancel", Anchor = AnchorStyles.Right | AnchorStyles.Top };
            okButton.Click += (s, e) => Guarded(OkClicked);
            cancelButton.Click += (s, e) => Guarded(CloseUnitForm);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(okButton);

            Controls.Add(grid);
            Controls.Add(buttons);
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        #endregion

        #region Properties

        public string UnitCaption { get; private set; }

        public bool GlobalProgrammingMode { get; private set; }

        #endregion

        #region Load

        /// <summary>
        /// Loads the unit (every unit of the list in global programming mode) through EDLTUnit on
        /// a worker thread, with a progress form when showProgress. In global programming mode
        /// the call waits for the load (pumping messages); otherwise it returns at once and the
        /// end of the load is announced by unitLoadReady. A failed load disposes the form.
        /// </summary>
        public bool LoadUnit(bool showProgress, bool databaseUnit)
        {
            units.Clear();
            foreach (var address in unitAddresses)
                units.Add(new EDLTUnit(projectName, network.NetworkAddress, address, progName, databaseUnit, network, UnitCaption));

            if (showProgress)
                ShowProgressForm("Loading " + Text);

            // The handle must exist before the worker reports back through BeginInvoke.
            if (!IsHandleCreated) CreateHandle();
            loadThread = new Thread(LoadUnitsThread) { Name = "Load eDLT Unit Thread", IsBackground = true };
            loadThread.Start();
            if (!GlobalProgrammingMode)
                return true;

            while (loadThread.IsAlive)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            LoadFinished();
            return loadSucceeded;
        }

        private void LoadUnitsThread()
        {
            var succeeded = units.Count > 0;
            try
            {
                foreach (var unit in units)
                {
                    unit.LoadUnit();
                    if (!unit.LoadSucceeded)
                    {
                        Log.Debug("eDLT unit {0} not loaded", unit.UnitPath);
                        succeeded = false;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Log.LogException(e);
                succeeded = false;
            }
            loadSucceeded = succeeded;

            if (GlobalProgrammingMode) return;
            try
            {
                BeginInvoke(new MethodInvoker(LoadFinished));
            }
            catch (Exception e)
            {
                // The form was closed during the load.
                Log.LogException(e);
            }
        }

        private void LoadFinished()
        {
            if (loadSucceeded)
            {
                FillParameters();
            }
            else
            {
                CloseProgressForm(true);
                WinUtil.FindAndMoveMsgBox("Load from Unit Failed");
                MessageBox.Show("An error happened when loading from the unit, please check the communication then try again.", "Load from Unit Failed",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            var handler = unitLoadReady;
            if (handler != null)
                handler(loadSucceeded ? Handle : IntPtr.Zero);
            // No one else closes the progress form in global programming mode.
            if (GlobalProgrammingMode)
                CloseProgressForm(false);
        }

        // Fills the grid from the first unit; drawing resumes when the host calls ResumeDrawing.
        private void FillParameters()
        {
            SuspendLayout();
            drawingSuspended = true;
            grid.Rows.Clear();
            foreach (var parameter in units[0].Parameters)
            {
                var row = grid.Rows[grid.Rows.Add(parameter.Name, parameter.Value)];
                row.Tag = parameter;
            }
            editedParameters.Clear();
        }

        public void ResumeDrawing()
        {
            if (drawingSuspended)
            {
                drawingSuspended = false;
                ResumeLayout(true);
            }
            Refresh();
        }

        private void ShowProgressForm(string caption)
        {
            var bar = new ProgressBar { Dock = DockStyle.Fill, Minimum = 0, Maximum = 100 };
            progressForm = new Form
            {
                Text = caption,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                ControlBox = false,
                ShowInTaskbar = false,
                TopMost = true,
                StartPosition = FormStartPosition.CenterScreen,
                ClientSize = new Size(300, 24)
            };
            progressForm.Controls.Add(bar);
            progressTimer = new System.Windows.Forms.Timer { Interval = 100 };
            progressTimer.Tick += (s, e) =>
                bar.Value = units.Count == 0 ? 0 : Math.Max(0, Math.Min(100, (int)units.Average(u => u.LoadSaveProgress.Progress)));
            progressTimer.Start();
            progressForm.Show();
        }

        /// <summary>
        /// Closes the progress form, if open; disposeForm also disposes this form (a failed load).
        /// </summary>
        public bool CloseProgressForm(bool disposeForm)
        {
            var wasOpen = progressForm != null;
            if (progressTimer != null)
            {
                progressTimer.Stop();
                progressTimer.Dispose();
                progressTimer = null;
            }
            if (progressForm != null)
            {
                progressForm.Close();
                progressForm.Dispose();
                progressForm = null;
            }
            if (disposeForm && !IsDisposed)
                Dispose();
            return wasOpen;
        }

        #endregion

        #region Save and close

        private void OkClicked()
        {
            grid.EndEdit();
            var handler = saveUnitDialogRequest;
            if (handler != null)
                handler(true);
            // In global programming mode the host has saved to each unit during the request.
            if (GlobalProgrammingMode)
                CloseUnitForm();
        }

        /// <summary>
        /// Saves the unit through C-Gate (database and/or physical unit; entire unit or the
        /// changed parameters), then its DLT labels and the network's default language when asked,
        /// and closes the dialog. A failed save leaves it open.
        /// </summary>
        public bool SaveUnit(bool database, bool physical, bool saveUnit, bool saveDlt, bool setDefaultLanguage)
        {
            if (units.Count == 0) return false;
            var unit = units[0];
            var saved = Save(() =>
            {
                var done = unit.SaveUnit(database, physical, saveUnit);
                if (done && saveDlt) done = unit.SaveDlt(true);
                if (done && setDefaultLanguage) done = network.SendSetDefaultLanguageCommand();
                return done;
            });
            if (!saved)
                return false;
            CloseUnitForm();
            return true;
        }

        /// <summary>
        /// Global programming: writes the values edited in this dialog to the unit at unitAddress
        /// (loading it first when it is not one of the dialog's units) and saves it.
        /// </summary>
        public bool SaveUnitForGlobalProgramming(string unitAddress)
        {
            return Save(() =>
            {
                var target = units.FirstOrDefault(u => u.UnitAddress == unitAddress);
                if (target == null)
                {
                    target = new EDLTUnit(projectName, network.NetworkAddress, unitAddress, progName, databaseUnit, network, UnitCaption);
                    target.LoadUnit();
                }
                if (!target.LoadSucceeded)
                    return false;
                foreach (var row in grid.Rows.Cast<DataGridViewRow>())
                {
                    var setting = (PPAttribute)row.Tag;
                    var parameter = target.Parameters.FirstOrDefault(p => p.Name == setting.Name);
                    if (parameter != null && editedParameters.Contains(setting.Name))
                        parameter.Value = setting.Value;
                }
                return target.SaveUnit(databaseUnit, true, false);
            });
        }

        // Runs a save with the wait cursor; false, and the user told, when it fails or throws.
        private bool Save(Func<bool> save)
        {
            grid.EndEdit();
            bool saved;
            Cursor = Cursors.WaitCursor;
            try
            {
                saved = save();
            }
            catch (Exception e)
            {
                Log.LogException(e);
                saved = false;
            }
            Cursor = Cursors.Default;

            if (!saved)
                ShowSaveFailed();
            return saved;
        }

        private static void ShowSaveFailed()
        {
            WinUtil.FindAndMoveMsgBox("Save to Unit Failed");
            MessageBox.Show("An error happened when saving to the unit, please check the communication then try again.", "Save to Unit Failed",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        // Closes the dialog, and the container window it was shown in, if any.
        private void CloseUnitForm()
        {
            var container = TopLevel ? null : ParentForm;
            Close();
            if (container != null)
                container.Close();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            var handler = closeDialog;
            if (handler != null)
                handler(Text);
        }

        /// <summary>
        /// Releases the progress form, the menu and the loaded units before the form is disposed.
        /// </summary>
        public void CleanUpResources()
        {
            CloseProgressForm(false);
            objectMenu.Dispose();
            units.Clear();
            editedParameters.Clear();
        }

        #endregion

        #region User input

        private void GridOnCellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex != 1) return;
            var row = grid.Rows[e.RowIndex];
            var parameter = row.Tag as PPAttribute;
            if (parameter == null) return;
            parameter.Value = Convert.ToString(row.Cells[1].Value);
            editedParameters.Add(parameter.Name);
        }

        private void GridOnCellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right && e.RowIndex >= 0)
                grid.CurrentCell = grid.Rows[e.RowIndex].Cells[1];
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.F10)
            {
                e.Handled = true;
                Guarded(ScanBarcode);
            }
            else if (e.KeyCode == Keys.F1)
            {
                e.Handled = true;
                Guarded(() => network.RequestShowHelp(HelpId));
            }
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            Guarded(() =>
            {
                var handler = BringToFrontRequest;
                if (handler != null)
                    handler(Text);
            });
        }

        // F10: the host scans the unit's barcode; the answer fills the catalogue and serial numbers.
        private void ScanBarcode()
        {
            var handler = scanBarCodeDialogRequest;
            if (handler == null || readOnlyMode) return;
            string barcode, serial;
            handler(out barcode, out serial);
            if (!string.IsNullOrEmpty(barcode)) SetParameterValue("CatalogNumber", barcode);
            if (!string.IsNullOrEmpty(serial)) SetParameterValue("SerialNumber", serial);
        }

        private DataGridViewRow FindRow(string parameterName)
        {
            return grid.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => ((PPAttribute)r.Tag).Name == parameterName);
        }

        private void SetParameterValue(string name, string value)
        {
            var row = FindRow(name);
            if (row != null)
                row.Cells[1].Value = value;
        }
        /// <summary>
        /// The C-Bus object the selected parameter holds, as [application, group, level] (parts it
        /// does not name are empty), and which part it holds: 0 for the parameter Application,
        /// 1 for a ...GroupAddress (a group of that application), 2 for a ...LevelAddress (a level
        /// of the group its ...GroupAddress namesake holds). Null when it holds none.
        /// </summary>
        private string[] SelectedObject(out int part)
        {
            part = -1;
            if (grid.CurrentRow == null) return null;
            var name = ((PPAttribute)grid.CurrentRow.Tag).Name;
            var value = Convert.ToString(grid.CurrentRow.Cells[1].Value);
            if (name == "Application")
            {
                part = 0;
                return new[] { value, string.Empty, string.Empty };
            }

            var application = ParameterValue("Application");
            if (application == null) return null;
            if (name.EndsWith("GroupAddress", StringComparison.Ordinal))
            {
                part = 1;
                return new[] { application, value, string.Empty };
            }
            if (name.EndsWith("LevelAddress", StringComparison.Ordinal))
            {
                part = 2;
                var group = ParameterValue(name.Substring(0, name.Length - "LevelAddress".Length) + "GroupAddress");
                return group == null ? null : new[] { application, group, value };
            }
            return null;
        }

        private string ParameterValue(string name)
        {
            var row = FindRow(name);
            return row == null ? null : Convert.ToString(row.Cells[1].Value);
        }

        private void ObjectMenuOnOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            int part;
            if (SelectedObject(out part) == null)
            {
                e.Cancel = true;
                return;
            }
            // Add changes the parameter, so only for the object it holds; Edit also for the
            // objects above it; the dynamic labels are a group's.
            objectMenu.Items[0].Enabled = part == 0 && !readOnlyMode;
            objectMenu.Items[2].Enabled = part == 1 && !readOnlyMode;
            objectMenu.Items[3].Enabled = part >= 1;
            objectMenu.Items[4].Enabled = part == 2 && !readOnlyMode;
            objectMenu.Items[5].Enabled = part == 2;
            for (var i = 6; i < 9; i++)
                objectMenu.Items[i].Enabled = part >= 1;
        }

        // Asks the host to add an application (part 0), group (1) or level (2); the parameter then holds the new one.
        private void AddObject(int part)
        {
            int held;
            var selected = SelectedObject(out held);
            if (selected == null || held != part || readOnlyMode) return;
            string added;
            if (part == 0)
                added = network.RequestAddApplication(selected[0]);
            else if (part == 1)
                added = network.RequestAddGroup(selected[0], selected[1]);
            else
                added = network.RequestAddLevel(selected[0], selected[1], selected[2]);
            if (!string.IsNullOrEmpty(added))
                grid.CurrentRow.Cells[1].Value = added;
        }

        private void EditObject(int part)
        {
            int held;
            var selected = SelectedObject(out held);
            if (selected == null || held < part) return;
            if (part == 0)
                network.RequestEditApplication(selected[0]);
            else if (part == 1)
                network.RequestEditGroup(selected[0], selected[1]);
            else
                network.RequestEditLevel(selected[0], selected[1], selected[2]);
        }

        // The host's dynamic-label dialogs for the group (and level): shown (0), hidden (1), without text (2).
        private void DynamicLabel(int kind)
        {
            int held;
            var selected = SelectedObject(out held);
            if (selected == null || held < 1) return;
            if (kind == 0)
                network.RequestDynamicLabelDialog(selected[0], selected[1], selected[2], LabelVariant, network.DefaultLanguage);
            else if (kind == 1)
                network.RequestDynamicLabelDialogHidden(selected[0], selected[1], selected[2], LabelVariant, network.DefaultLanguage);
            else
                network.RequestDynamicLabelDialogWithoutText(selected[0], selected[1], LabelVariant, network.DefaultLanguage);
        }

        // Runs a handler; an exception is logged and reported to the host with its stack trace.
        private void Guarded(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Log.LogException(e);
                var handler = ExceptionNotification;
                if (handler != null)
                    handler(string.Format("{0}\n{1}", e.Message, e.StackTrace));
            }
        }

        #endregion
    }
}
