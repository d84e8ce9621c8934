/*
 * Registers the module controller and the non-visual plugin that the Hydra host loads from this
 * assembly. TheModuleController builds a component container with two 16 by 16, 8-bit image lists
 * using a transparent colour and assigns them to the base class's LargeImages and SmallImages.
 * Both lists are created with the container, so disposing the controller disposes them too.
 * ProjectXMLChangePlugin implements IProjectXMLChangeNotifications by forwarding calls: project
 * XML changes go to the global network manager, and log calls go to SharpLogger.
 */
using RemObjects.Hydra;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using RemObjects.Hydra.CrossPlatform;


[assembly: System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:Literals should be parameterized", MessageId="delphi")]
[assembly: System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", MessageId="smallImages")]
[assembly: System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", MessageId="largeImages")]
namespace HydraWPFPlugins
{
    [ModuleController(Name = "HydraWPFModuleController", Description = "Hydra wpf module controller")]
    public class TheModuleController : ModuleController
    {
        /// <summary>
        /// Owns the image lists created in InitializeComponent and is disposed together with the
        /// controller.
        /// </summary>
        private IContainer components;
        private ImageList smallImages;
        private ImageList largeImages;

        public TheModuleController()
        {
            InitializeComponent();
        }

        #region Dispose()

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            // 
            // smallImages
            // 
            this.smallImages = new System.Windows.Forms.ImageList(this.components);
            this.smallImages.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.smallImages.ImageSize = new System.Drawing.Size(16, 16);
            this.smallImages.TransparentColor = System.Drawing.Color.Transparent;

            // 
            // largeImages
            // 
            this.largeImages = new System.Windows.Forms.ImageList(this.components);
            this.largeImages.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.largeImages.ImageSize = new System.Drawing.Size(16, 16);
            this.largeImages.TransparentColor = System.Drawing.Color.Transparent;
            this.LargeImages = this.largeImages;
            this.SmallImages = this.smallImages;
        }

        #endregion
    }

    /// <summary>
    /// 非可视插件，主要提供日志记录功能
    /// </summary>
    [NonVisualPlugin]
    [Plugin(Name = "NonVisualHydraWPFPlugins", Description = "Non-visual test plugin")]
    public class ProjectXMLChangePlugin
        : NonVisualPlugin, IProjectXMLChangeNotifications
    {
        private IContainer components;

        #region Construction

        public ProjectXMLChangePlugin()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Adds the plugin to the given designer container before initialising it.
        /// </summary>
        public ProjectXMLChangePlugin(IContainer container)
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            container.Add(this);

            InitializeComponent();
        }

        #endregion
        #region IProjectXMLChangeNotifications Members

        public void OnProjectXMLChanged(string ProjectName)
        {
            //工程文件被外部修改，CGNG需要重新读取数据库
            CBusLogicModel.Logic.CBusNetworkGlobalManager.OnProjectXMLChanged(ProjectName);
        }

        public void SharpLog(string level, string info)
        {
            // Every message is written at debug level, whatever level string the caller passes.
            SharpLogger.Log.Debug(info);
        }

        public void ShutDownLog()
        {
            SharpLogger.Log.ShutdownLog();
        }
        #endregion

        #region Dispose()

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code

        /// 
        /// Required method for plugin registration; 
        /// the method name can't be changed and no other methods should be called
        ///		
        private void InitializeComponent()
        {
            this.components = new Container();
        }

        #endregion
    }
}
