using RemObjects.Hydra;

namespace HydraWPFPlugins
{
    /// <summary>
    /// 与主程序交互的可视化插件
    /// </summary>
    public partial class ArcDimVisualPlugin
    {
    }

    /// <summary>
    /// 示例插件
    /// </summary>
    public partial class HydraExampleVisualPlugin
    {
    }
}
