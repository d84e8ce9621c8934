using System.Runtime.InteropServices;

namespace HydraCommon
{
    /// <summary>
    /// A view model that names the host help topic for its tab.
    /// </summary>
    [Guid("9A4B6C2D-1E3F-4A5B-8C7D-2E1F0A9B8C3D")]
    public interface IHelpId
    {
        string HelpId { get; }
    }
}
