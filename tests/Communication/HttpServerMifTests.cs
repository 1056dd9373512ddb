using System.Net;
using System.Net.Sockets;
using Communication.Interfaces.HTTP.MIF;
using Communication.Server.HTTP;
using MIF;
using MIF.Extensions;
using Xunit;

namespace DRATAVELHostProgram.Tests.Communication
{
    /// <summary>
    /// The host's web server base answers management queries about its own state and its
    /// handler mappings.
    /// </summary>
    public class HttpServerMifTests
    {
        private class NoHandler : global::Communication.Interfaces.IHttpHandler
        {
            public void ProcessRequest(System.Web.HttpContextBase context) { }
        }

        [Fact]
        public async Task AnswersServerAndVirtualDirectoryQueries()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var server = new HttpServerMif { Address = IPAddress.Loopback, Port = port };
            server.AddHandlerMapping("/files", new NoHandler());
            server.Start();
            try
            {
                var self = (await ((IMISource)server).Query(new MIQuery())).ExtractRecords<HttpServerMI>().Single();
                Assert.True(self.Running);

                var directory = (await ((IMISource)server).Query(new MIQuery("VirtualDirectory"))).ExtractRecords<HttpVirtualDirectoryMI>().Single();
                Assert.Equal("/files", directory.Path);
                Assert.Equal(nameof(NoHandler), directory.HandlerTypeName);

                await Assert.ThrowsAsync<NotSupportedException>(() => ((IMISource)server).Query(new MIQuery("Other")));
            }
            finally { server.Dispose(); }
        }
    }
}
