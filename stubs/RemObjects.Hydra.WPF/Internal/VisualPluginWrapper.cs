// Stand-in for the Hydra framework's managed wrapper of a WPF plug-in
// (RemObjects.Hydra.WPF.Internal.VisualPluginWrapper): the host calls the plug-in's interfaces
// through the wrapper named by the plug-in's NeedsManagedWrapper attribute.
namespace RemObjects.Hydra.WPF.Internal
{
    public class VisualPluginWrapper
    {
        /// <summary>
        /// The wrapped plug-in; the host sets it when it creates the wrapper.
        /// </summary>
        public VisualPlugin PluginInstance { get; set; }
    }
}
