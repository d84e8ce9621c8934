// Stand-in for the Hydra framework's plug-in attributes (RemObjects.Hydra): the host reads them to
// find the plug-ins, module controller and managed wrappers of an assembly.
using System;

namespace RemObjects.Hydra
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class VisualPluginAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class NonVisualPluginAttribute : Attribute
    {
    }

    /// <summary>
    /// Names the wrapper class through which the host calls the plug-in's interfaces.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NeedsManagedWrapperAttribute : Attribute
    {
        public NeedsManagedWrapperAttribute(Type wrapperType)
        {
            WrapperType = wrapperType;
        }

        public Type WrapperType { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ModuleControllerAttribute : Attribute
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
