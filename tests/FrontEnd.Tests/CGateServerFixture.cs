using System;
using System.IO;
using CGateStandIn;
using Xunit;

namespace FrontEnd.Tests
{
    /// <summary>
    /// One C-Gate stand-in (stubs/CGate) for the "CGate" collection, started in-process on free
    /// ports with the project folder the build copies beside the tests.
    /// </summary>
    public class CGateServerFixture : IDisposable
    {
        public CGateServerFixture()
        {
            Server = new CGateServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "project"));
            Server.Start(0, 0);
        }

        public CGateServer Server { get; private set; }

        public int Port
        {
            get { return Server.Port; }
        }

        public int TlsPort
        {
            get { return Server.TlsPort; }
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    [CollectionDefinition("CGate")]
    public class CGateCollection : ICollectionFixture<CGateServerFixture>
    {
    }
}
