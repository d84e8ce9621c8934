/*
 * Read state reused across asynchronous reads: a 16 KB buffer for each chunk and a builder that
 * holds a partial line until its end arrives.
 */
using System.Net.Sockets;
using System.Text;

namespace SharpCGateCommunicator
{
    public class StateObject
    {
        // Client  socket.
        public Socket workSocket;
        // Size of receive buffer.
        public const int bufferSize = 16 * 1024;
        // Receive buffer.
        public byte[] buffer = new byte[bufferSize];
        // Received data string.
        public StringBuilder Sb = new StringBuilder();
    }
}
