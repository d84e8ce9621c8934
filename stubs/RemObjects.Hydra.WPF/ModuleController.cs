// Stand-in for the Hydra framework's module controller (RemObjects.Hydra.ModuleController): one per
// plug-in assembly, holding the images the host shows for its plug-ins.
using System.ComponentModel;
using System.Windows.Forms;

namespace RemObjects.Hydra
{
    public class ModuleController : Component
    {
        public ImageList LargeImages { get; set; }
        public ImageList SmallImages { get; set; }
    }
}
