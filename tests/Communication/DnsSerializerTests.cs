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
    }
}
