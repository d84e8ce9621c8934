// Stand-in for the Hydra host (the Delphi Toolkit) of 002_HydraWPFPlugins: connects to C-Gate,
// loads the plug-in module (its module controller), creates the ArcDimmer plug-in (or, with
// --example, the example plug-in) and its managed wrapper as the Hydra framework does, gives it the
// host object, calls OnCreateUnitDialog through the wrapper and shows the plug-in in a window.
// WPF runs only on Windows, so this program does too.
using System;
using System.Linq;
using System.Windows.Forms;
using CBusLogicModel;
using HydraWPFPlugins;
using RemObjects.Hydra;
using RemObjects.Hydra.WPF;
using RemObjects.Hydra.WPF.Internal;

namespace HydraHost
{
    public static class Program
    {
        private const string Usage =
            "HydraHost [--cgate HOST] [--port N] [--plain] [--project NAME] [--network N] [--unit N] [--channels 3|6|12]\n" +
            "          [--database] [--readonly] [--serial S] [--catalog C] [--example]";

        [STAThread]
        public static int Main(string[] args)
        {
            string cgateHost = "127.0.0.1", project = "HOME", network = "254", unit = "22", channels = "12";
            string serial = string.Empty, catalog = string.Empty;
            int port = 0;
            bool plain = false, databaseUnit = false, readOnly = false, example = false;
            for (int i = 0; i < args.Length; i++)
            {
                bool hasValue = i + 1 < args.Length;
                switch (args[i])
                {
                    case "--cgate": if (hasValue) cgateHost = args[++i]; break;
                    case "--port": if (hasValue) port = int.Parse(args[++i]); break;
                    case "--plain": plain = true; break;
                    case "--project": if (hasValue) project = args[++i]; break;
                    case "--network": if (hasValue) network = args[++i]; break;
                    case "--unit": if (hasValue) unit = args[++i]; break;
                    case "--channels": if (hasValue) channels = args[++i]; break;
                    case "--database": databaseUnit = true; break;
                    case "--readonly": readOnly = true; break;
                    case "--serial": if (hasValue) serial = args[++i]; break;
                    case "--catalog": if (hasValue) catalog = args[++i]; break;
                    case "--example": example = true; break;
                    default:
                        Console.WriteLine(Usage);
                        return 1;
                }
            }
            if (port == 0)
                port = plain ? 20023 : 20123;

            // The host's connection to C-Gate, which the plug-ins' model then uses
            CGateCommunicatorFactory.GetConnection(cgateHost, port, !plain);

            Application.EnableVisualStyles();
            var caption = string.Format("ArcDimmer {0} channels - //{1}/{2}/p/{3}", channels, project, network, unit);
            var form = new Form { Text = caption, Width = 800, Height = 600 };
            var notifications = new ProjectXMLChangePlugin();

            // The Hydra framework loads the module through its controller, then creates the
            // plug-in and the wrapper its attribute names
            var module = typeof(ArcDimVisualPlugin).Assembly;
            var controller = (ModuleController)Activator.CreateInstance(
                module.GetTypes().First(t => t.IsDefined(typeof(ModuleControllerAttribute), false)));
            var pluginType = example ? typeof(HydraExampleVisualPlugin) : typeof(ArcDimVisualPlugin);
            var plugin = (VisualPlugin)Activator.CreateInstance(pluginType);
            var wrapperAttribute = (NeedsManagedWrapperAttribute)Attribute.GetCustomAttribute(
                pluginType, typeof(NeedsManagedWrapperAttribute));
            var wrapper = (VisualPluginWrapper)Activator.CreateInstance(wrapperAttribute.WrapperType);
            wrapper.PluginInstance = plugin;
            var visualControl = (IVisualControl)wrapper;

            plugin.Host = new HostFunctions(form, notifications, serial, catalog);
            form.Controls.Add(plugin.WinformHost);

            bool created = visualControl.OnCreateUnitDialog(project, network, unit, databaseUnit, cgateHost,
                port.ToString(), caption, form.Handle.ToInt32(), readOnly, "CHANNELNUM=" + channels);
            Console.WriteLine("OnCreateUnitDialog -> {0}", created);

            form.FormClosing += (s, e) => e.Cancel = !visualControl.OnCloseUnitDialog();
            Application.Run(form);

            controller.Dispose();
            notifications.ShutDownLog();
            return 0;
        }
    }
}
