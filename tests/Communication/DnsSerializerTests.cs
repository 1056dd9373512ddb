using System.Linq;
using Communication.Interfaces.DNS;
using Communication.Interfaces.DNS.Records;
using Communication.Interfaces.DNS.Serialization;
using Xunit;

namespace DRATAVELHostProgram.Tests.Communication
{
    public class DnsSerializerTests
    {
        /// <summary>
        /// A response to an SRV query whose answer names point back into the question.
        /// </summary>
        private static readonly byte[] ServiceResponse =
        {
            0x12, 0x34, 0x81, 0x80, 0, 1, 0, 2, 0, 0, 0, 0,
            5, (byte)'_', (byte)'c', (byte)'u', (byte)'b', (byte)'e',
            5, (byte)'_', (byte)'c', (byte)'u', (byte)'t', (byte)'y',
            7, (byte)'e', (byte)'x', (byte)'a', (byte)'m', (byte)'p', (byte)'l', (byte)'e',
            3, (byte)'o', (byte)'r', (byte)'g', 0, 0, 33, 0, 1,
            0xC0, 12, 0, 33, 0, 1, 0, 0, 1, 44, 0, 13,
            0, 10, 0, 5, 0x20, 0xFB, 4, (byte)'h', (byte)'o', (byte)'s', (byte)'t', 0xC0, 24,
            4, (byte)'h', (byte)'o', (byte)'s', (byte)'t', 0xC0, 24, 0, 1, 0, 1, 0, 0, 0, 60, 0, 4,
            192, 0, 2, 7,
        };

        [Fact]
        public void DecodesServiceAnswerWithCompressedNames()
        {
            var message = new DnsSerializer().DeserializeMessage(ServiceResponse);

            var response = Assert.IsType<DnsResponse>(message);
            Assert.Equal(0x1234, response.TransactionID);
            Assert.Equal("_cube._cuty.example.org", response.Questions.Single().Name);

            var srv = response.Answers.OfType<SRV>().Single();
            Assert.Equal(("host.example.org", 8443, 10, 5), (srv.Target, (int)srv.Port, (int)srv.Priority, (int)srv.Weight));

            var a = response.Answers.OfType<A>().Single();
            Assert.Equal(("host.example.org", "192.0.2.7", 60u), (a.Name, a.Address.ToString(), a.TTL));
        }

        [Fact]
        public void EncodesRequestThatDecodesToTheSameQuestion()
        {
            var request = new DnsRequest("example.org", DnsType.MX, DnsClass.INET, recurse: true) { TransactionID = 7 };

            var decoded = new DnsSerializer().DeserializeMessage(new DnsSerializer().SerializeMessage(request));

            Assert.IsType<DnsRequest>(decoded);
            Assert.True(decoded.RecurseDesired);
            var question = decoded.Questions.Single();
            Assert.Equal(("example.org", DnsType.MX, DnsClass.INET), (question.Name, question.Type, question.Class));
        }

        [Fact]
        public void AnIPv6LiteralUriHostResolvesToItsAddress()
        {
            var host = new System.Uri("http://[::1]:8080/x").Host;

            Assert.Equal(new[] { System.Net.IPAddress.IPv6Loopback }, global::Communication.Client.DNS.HostsFileEmulator.ResolveHostName(host));
        }

        /// <summary>
        /// A name without MX records still has its A record looked up by the server afterwards.
        /// </summary>
        [Fact]
        public void AnEmptyAnswerForOneTypeLeavesTheOtherTypesOfTheNameToTheServer()
        {
            using var server = new System.Net.Sockets.UdpClient(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 0));
            server.Client.ReceiveTimeout = 5000;
            _ = System.Threading.Tasks.Task.Run(() =>
            {
                for (int i = 0; i < 2; i++)
                {
                    System.Net.IPEndPoint from = null;
                    var query = server.Receive(ref from);
                    var a = query[query.Length - 3] == 1;
                    var reply = query.Concat(a ? new byte[] { 0xC0, 12, 0, 1, 0, 1, 0, 0, 0, 60, 0, 4, 192, 0, 2, 7 } : new byte[0]).ToArray();
                    reply[2] = 0x81; reply[3] = 0x80; reply[7] = (byte)(a ? 1 : 0);
                    server.Send(reply, reply.Length, from);
                }
            });
            var resolver = new global::Communication.Client.DNS.StandaloneDnsResolver { ServerAddress = System.Net.IPAddress.Loopback, ServerPort = ((System.Net.IPEndPoint)server.Client.LocalEndPoint).Port };

            Assert.Empty(resolver.GetMailExchangerNames("nomx.example.org"));
            Assert.Equal(new object[] { System.Net.IPAddress.Parse("192.0.2.7") }, resolver.GetHostAddresses("nomx.example.org"));
        }
    }
}
