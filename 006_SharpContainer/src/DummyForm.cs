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
    }
}
