// Stand-in for the Hydra framework's base of plug-ins without a user interface
// (RemObjects.Hydra.NonVisualPlugin): a component the host creates and calls through its interfaces.
using System.ComponentModel;

namespace RemObjects.Hydra
{
    public class NonVisualPlugin : Component
    {
    }
}
