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
        private static readonly object SyncRoot = new object();
        private static readonly List<CBusNetwork> Networks = new List<CBusNetwork>();

        /// <summary>
        /// The network of projectName at networkAddress, made (and loaded) on first use.
        /// </summary>
        public static CBusNetwork GetNetwork(string projectName, string networkAddress, bool includeImages)
        {
            lock (SyncRoot)
            {
                var network = Networks.FirstOrDefault(n => n.ProjectName == projectName && n.NetworkAddress == networkAddress);
                if (network == null)
                {
                    network = new CBusNetwork(projectName, networkAddress, includeImages);
                    Networks.Add(network);
                }
                return network;
            }
        }

        /// <summary>
        /// Reloads the networks of projectName.
        /// </summary>
        public static void OnProjectXMLChanged(string projectName)
        {
            List<CBusNetwork> changed;
            lock (SyncRoot)
                changed = Networks.Where(n => n.ProjectName == projectName).ToList();
            foreach (var network in changed)
            {
                try
                {
                    network.RefreshData();
                }
                catch (Exception e)
                {
                    Log.LogException(e);
                }
            }
        }
    }
}
