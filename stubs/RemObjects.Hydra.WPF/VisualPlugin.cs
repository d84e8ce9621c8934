// Stand-in for the Hydra framework's WPF visual plug-in (RemObjects.Hydra.WPF.VisualPlugin): a WPF
// user control that the host embeds through a WinForms control and gives its host object.
using System.Windows.Forms.Integration;
using RemObjects.Hydra.CrossPlatform;

namespace RemObjects.Hydra.WPF
{
    public class VisualPlugin : System.Windows.Controls.UserControl
    {
        private ElementHost _winformHost;

        /// <summary>
        /// The host object; the host sets it after creating the plug-in.
        /// </summary>
        public IHYCrossPlatformInterface Host { get; set; }

        /// <summary>
        /// The WinForms control holding this plug-in, which the host places on its own window.
        /// </summary>
        public System.Windows.Forms.Control WinformHost
        {
            get
            {
                if (_winformHost == null)
                    _winformHost = new ElementHost { Child = this, Dock = System.Windows.Forms.DockStyle.Fill };
                return _winformHost;
            }
        }
    }
}
