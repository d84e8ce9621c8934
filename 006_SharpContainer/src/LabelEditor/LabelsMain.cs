/*
 * Edits the group labels of one network in a WinForms grid built in code. FillLabels adds one row
 * per group of each application and, when includeLevels is set and
 * CBusApplication.IsTriggerAddress accepts the application, one row per level. The cells hold the
 * addresses, and each command reads them back from the current row. ShowWindow can trim the grid,
 * lock it and pick a start row before showing the form modally, and OnShown then moves the
 * selection to that row. The language and variant boxes feed every send and dynamic-label request.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using CBusLogicModel;
using GlobalCommon;
using SharpCGateCommunicator;
using SharpLogger;

namespace LabelEditor
{
    /// <summary>
    /// The label editor: the network's group labels (application, group, level, text), each
    /// sent to the network with C-Gate's label commands. Languages and the dynamic-label dialogs
    /// belong to the host and are asked for through the network's request methods.
    /// </summary>
    public class LabelsMain : Form
    {
        #region Fields

        private readonly CBusNetwork network;
        private readonly bool includeLevels;
        private readonly DataGridView grid;
        private readonly ComboBox languageBox;
        private readonly NumericUpDown variantBox;
        private readonly Label statusLabel;
        private readonly Button sendButton;
        /// <summary>
        /// Set by ShowWindow before ShowDialog and read by OnShown; it is null when no row matched.
        /// </summary>
        private DataGridViewRow startRow;

        #endregion

        #region Construction

        /// <param name="includeLevels">also list the levels (action selectors) of trigger groups</param>
        public LabelsMain(CBusNetwork network, bool includeLevels)
        {
            this.network = network;
            this.includeLevels = includeLevels;

            Text = "Label Editor - " + network.ProjectName + "/" + network.NetworkAddress;
            ClientSize = new Size(520, 400);
            StartPosition = FormStartPosition.CenterScreen;

            grid = new DataGridView
            {
                Name = "gridLabels",
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                MultiSelect = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            // Column order is relied on: IsRow, SendLabel and DynamicLabel read cells 0 to 3 by
            // index, and OnShown selects cell 3 for editing.
            grid.Columns.Add("Application", "Application");
            grid.Columns.Add("Group", "Group");
            grid.Columns.Add("Level", "Level");
            grid.Columns.Add("Text", "Text");
            // The three address columns are read-only, so only the Text cell can be edited.
            for (var i = 0; i < 3; i++)
                grid.Columns[i].ReadOnly = true;

            languageBox = new ComboBox { Name = "cbLanguage", DropDownStyle = ComboBoxStyle.DropDownList, Width = 60 };
            // The list starts with only the network's default language; AddLanguage adds the
            // others.
            languageBox.Items.Add(network.DefaultLanguage);
            languageBox.SelectedIndex = 0;
            // Variants run from 1 to 255, and ShowWindow clamps the requested variant into this
            // range.
            variantBox = new NumericUpDown { Name = "nudVariant", Minimum = 1, Maximum = 255, Value = 1, Width = 50 };
            var top = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32 };
            top.Controls.Add(new Label { Text = "Language", AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
            top.Controls.Add(languageBox);
            top.Controls.Add(new Label { Text = "Variant", AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
            top.Controls.Add(variantBox);
            // Language parses the selected item as an integer, so a non-numeric item sends 0 to
            // the host.
            top.Controls.Add(Command("btnSetDefaultLanguage", "Set Default", () => network.RequestSetDefaultLanguage(Language.ToString(CultureInfo.InvariantCulture))));
            top.Controls.Add(Command("btnAddLanguage", "Add Language", AddLanguage));

            var bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 64 };
            sendButton = Command("btnSend", "Send Label", SendLabel);
            bottom.Controls.Add(sendButton);
            bottom.Controls.Add(Command("btnDynamicLabel", "Dynamic Label...", () => DynamicLabel(0)));
            bottom.Controls.Add(Command("btnHiddenDynamicLabel", "Hidden Dynamic Label...", () => DynamicLabel(1)));
            bottom.Controls.Add(Command("btnDynamicLabelWithoutText", "Dynamic Label Without Text...", () => DynamicLabel(2)));
            bottom.Controls.Add(Command("btnClose", "Close", Close));
            statusLabel = new Label { Name = "lblStatus", AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
            bottom.Controls.Add(statusLabel);

            // WinForms docks controls from the end of the collection backwards, so the top and
            // bottom panels claim their edges first, and the grid, added first, fills what is
            // left.
            Controls.Add(grid);
            Controls.Add(top);
            Controls.Add(bottom);

            // Rows are filled in the constructor, so ShowWindow trims and searches an already
            // complete grid.
            FillLabels();
        }

        private Button Command(string name, string text, Action action)
        {
            var button = new Button { Name = name, Text = text, AutoSize = true };
            button.Click += (s, e) => action();
            return button;
        }

        #endregion

        #region Showing

        /// <summary>
        /// Opens the editor on one group (and its level unless levelAddress is -1) and returns
        /// when it is closed. groupOnly lists just that group; readOnly allows no sending.
        /// </summary>
        public DialogResult ShowWindow(IWin32Window owner, int appAddress, int groupAddress, int variant, bool groupOnly, int levelAddress, bool readOnly)
        {
            // Clamps into 1..255: a variant of 0 becomes 1, and 300 becomes 255.
            variantBox.Value = Math.Max(variantBox.Minimum, Math.Min(variantBox.Maximum, variant));
            if (groupOnly)
            {
                // ToList copies the rows first, because removing rows while enumerating the grid's
                // collection would throw. A null level matches only rows with an empty level, so
                // the level rows of the same group are removed too: with application 56 and group
                // 3, only the 56/3 group row remains.
                foreach (var row in grid.Rows.Cast<DataGridViewRow>().Where(r => !IsRow(r, appAddress, groupAddress, null)).ToList())
                    grid.Rows.Remove(row);
            }
            if (readOnly)
            {
                // Grid editing and sending are disabled, but the dynamic-label buttons stay
                // enabled.
                grid.ReadOnly = true;
                sendButton.Enabled = false;
            }

            // The level's row is tried first, then the group's own row. With levelAddress 5 but
            // groupOnly set, the level rows are already gone, so the group row is chosen; if the
            // group is absent too, startRow stays null.
            startRow = grid.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => IsRow(r, appAddress, groupAddress, levelAddress < 0 ? null : (int?)levelAddress))
                       ?? grid.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => IsRow(r, appAddress, groupAddress, null));
            return ShowDialog(owner);
        }

        // The row ShowWindow opens on is selected once the grid shows.
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (startRow == null || startRow.Index < 0) return;
            // Putting the current cell on the Text column lets the user start editing the label,
            // and the next line scrolls that row to the top of the view.
            grid.CurrentCell = startRow.Cells[3];
            grid.FirstDisplayedScrollingRowIndex = startRow.Index;
        }

        // levelAddress null: the group's own row (no level).
        private static bool IsRow(DataGridViewRow row, int appAddress, int groupAddress, int? levelAddress)
        {
            // Convert.ToString turns a null cell into an empty string, so an empty level column
            // marks the group's own row.
            var level = Convert.ToString(row.Cells[2].Value);
            return Convert.ToString(row.Cells[0].Value) == appAddress.ToString(CultureInfo.InvariantCulture)
                   && Convert.ToString(row.Cells[1].Value) == groupAddress.ToString(CultureInfo.InvariantCulture)
                   && (levelAddress == null ? level.Length == 0 : level == levelAddress.Value.ToString(CultureInfo.InvariantCulture));
        }

        private void FillLabels()
        {
            grid.Rows.Clear();
            foreach (var application in network.Applications)
                foreach (var group in application.Groups)
                {
                    // The empty level cell is what IsRow and SendLabel use to tell a group row
                    // from a level row.
                    grid.Rows.Add(application.Address, group.Address, string.Empty, group.Name);
                    if (includeLevels && CBusApplication.IsTriggerAddress(application.AddressAsInt))
                        foreach (var level in group.Levels)
                            grid.Rows.Add(application.Address, group.Address, level.Address, level.Name);
                }
        }

        #endregion

        #region Commands

        private int Language
        {
            get
            {
                int language;
                return int.TryParse(Convert.ToString(languageBox.SelectedItem), NumberStyles.Integer, CultureInfo.InvariantCulture, out language) ? language : 0;
            }
        }

        /// <summary>
        /// Sends the selected row's text as its label: the lighting or trigger label command by the
        /// application, the unicode form when the text has characters beyond ISO-8859-1.
        /// </summary>
        private void SendLabel()
        {
            var row = grid.CurrentRow;
            if (row == null) return;
            // Commits a cell still being edited, so the typed text, not the old value, is read
            // from cell 3.
            grid.EndEdit();
            var app = Convert.ToString(row.Cells[0].Value);
            var group = int.Parse(Convert.ToString(row.Cells[1].Value), CultureInfo.InvariantCulture);
            var levelText = Convert.ToString(row.Cells[2].Value);
            // A group row sends action -1; a level row sends its level address.
            var action = levelText.Length == 0 ? -1 : int.Parse(levelText, CultureInfo.InvariantCulture);
            var text = Convert.ToString(row.Cells[3].Value);
            var variant = (int)variantBox.Value;
            var connection = CGateCommunicatorFactory.Connection;

            CGateRspResult result;
            try
            {
                // The application cell is parsed again to choose the trigger or lighting form; a
                // parse failure or any exception from the send is logged and treated like a failed
                // result.
                result = CBusApplication.SendLabel(connection, app, CBusApplication.IsTriggerAddress(int.Parse(app, CultureInfo.InvariantCulture)),
                                                   Language, group, action, variant, text);
            }
            catch (Exception e)
            {
                Log.LogException(e);
                result = null;
            }

            // Only a Succ status counts; a null result, left by an exception, also leads to the
            // failure message.
            if (result != null && result.Status == ResultStatus.Succ)
            {
                statusLabel.Text = "Label sent";
                return;
            }
            statusLabel.Text = "Label not sent";
            Log.Debug("Label {0}/{1} not sent:{2}", app, group, result == null ? string.Empty : result.GetErrorStr());
            // Must run before MessageBox.Show, which blocks; its timer then finds the box by this
            // same caption.
            WinUtil.FindAndMoveMsgBox("Send Label Failed");
            MessageBox.Show("The label could not be sent, please check the communication then try again.", "Send Label Failed",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void AddLanguage()
        {
            var language = network.RequestAddLanguage();
            // A null or empty reply from the host adds nothing and leaves the selection as it was.
            if (string.IsNullOrEmpty(language)) return;
            // Keeps a language from being listed twice when the host returns one already present.
            if (!languageBox.Items.Contains(language))
                languageBox.Items.Add(language);
            languageBox.SelectedItem = language;
        }

        // The host's dynamic-label dialogs for the selected row: shown (0), hidden (1), without text (2).
        private void DynamicLabel(int kind)
        {
            var row = grid.CurrentRow;
            if (row == null) return;
            var app = Convert.ToString(row.Cells[0].Value);
            var group = Convert.ToString(row.Cells[1].Value);
            var level = Convert.ToString(row.Cells[2].Value);
            var variant = variantBox.Value.ToString(CultureInfo.InvariantCulture);
            var language = Language.ToString(CultureInfo.InvariantCulture);
            // Any kind other than 0 or 1 asks for the dialog without text, which receives no
            // level.
            if (kind == 0)
                network.RequestDynamicLabelDialog(app, group, level, variant, language);
            else if (kind == 1)
                network.RequestDynamicLabelDialogHidden(app, group, level, variant, language);
            else
                network.RequestDynamicLabelDialogWithoutText(app, group, variant, language);
        }

        #endregion
    }
}
