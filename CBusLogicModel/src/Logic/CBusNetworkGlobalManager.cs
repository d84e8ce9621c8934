using System;
using System.Collections.Generic;
using System.Linq;
using SharpLogger;

namespace CBusLogicModel.Logic
{
    /// <summary>
    /// Keeps one network per project and network address for the plug-ins.
    /// </summary>
    public static class CBusNetworkGlobalManager
    {
        public static CBusNetwork GetNetwork(string projectName, string networkAddress, bool includeImages)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reloads the networks of projectName.
        /// </summary>
        public static void OnProjectXMLChanged(string projectName)
        {
            throw new NotImplementedException();
        }
    }
}
