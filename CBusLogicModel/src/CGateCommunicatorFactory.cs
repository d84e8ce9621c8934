/*
 * Caches C-Gate connections under the key "address:port" and records which one the model currently
 * uses. GetConnection creates, replaces or reconnects the cached entry, and makes it current even
 * when connecting fails. The Connection property falls back to CGateConnection's own default
 * address, port and TLS setting. Both paths take the same lock, so threads share one connection
 * per key.
 */
using System;
using System.Collections.Generic;
using SharpCGateCommunicator;
using SharpLogger;

namespace CBusLogicModel
{
    /// <summary>
    /// Hands out one shared, connected CGateConnection per address and port. The model talks
    /// through Connection: the connection made last, else one with CGateConnection's own
    /// defaults.
    /// </summary>
    public static class CGateCommunicatorFactory
    {
        private static readonly object SyncRoot = new object();
        private static readonly Dictionary<string, CGateConnection> Connections = new Dictionary<string, CGateConnection>();
        private static CGateConnection current;

        public static CGateConnection GetConnection(string address, int port, bool secureSocket)
        {
            lock (SyncRoot)
            {
                var key = address + ":" + port;
                CGateConnection connection;
                // A cached entry with the other TLS setting is disconnected and replaced, so one
                // address and port never keep both a plain and a TLS connection.
                if (!Connections.TryGetValue(key, out connection) || connection.SecureSocket != secureSocket)
                {
                    if (connection != null)
                        connection.Disconnect();
                    connection = new CGateConnection { IPAddrStr = address, Port = port, SecureSocket = secureSocket };
                    Connections[key] = connection;
                }
                if (!connection.Connected)
                {
                    connection.Connect();
                    if (!connection.Connected)
                        Log.Debug("C-Gate connection to {0}:{1} could not be made", address, port);
                }
                // A connection that is still unconnected is cached and made current all the same,
                // so callers must check Connected themselves, as both example programs do.
                current = connection;
                return connection;
            }
        }

        /// <summary>
        /// The connection the model uses.
        /// </summary>
        public static CGateConnection Connection
        {
            get
            {
                lock (SyncRoot)
                {
                    if (current == null)
                    {
                        var defaults = new CGateConnection();
                        // GetConnection takes SyncRoot again while this getter already holds it.
                        // C# locks are re-entrant, so this call does not block.
                        current = GetConnection(defaults.IPAddrStr, defaults.Port, defaults.SecureSocket);
                    }
                    return current;
                }
            }
        }
    }
}
