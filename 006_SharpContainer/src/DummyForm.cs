using System;
using System.Windows.Forms;

namespace SharpContainer
{
    /// <summary>
    /// Plain container window: ShowUnitDialogByFormText puts a unit form into it and shows it
    /// modally over the host's window.
    /// </summary>
    public class DummyForm : Form
    {
        public DummyForm()
        {
            StartPosition = FormStartPosition.CenterParent;
        }

        /// <summary>
        /// Mono disables every other form of the thread when a dialog opens, the unit form inside
        /// this one included; it is enabled again once this dialog shows.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            foreach (Control control in Controls)
                control.Enabled = true;
        }
    }
}
