using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Communication.Server.DIGID;
using Communication.Server.DIGID.Abstract;
using Communication.Server.DIGID.Commands;
using Communication.Server.DIGID.Conversion;
using Communication.Server.HTTP;
using Security.Interfaces.Passwords;
using Serialization.BER;
using Xunit;

namespace DRATAVELHostProgram.Tests.Communication
{
    /// <summary>
    /// The DIGID certificate authority's HTTP handlers, served by the project's HTTP server, and
    /// the curve point text form of the password exchange.
    /// </summary>
    public class DigidTests : IDisposable
    {
        /// <summary>
        /// A domain authority with its own RSA key; the root has a fixed CRL and certificate.
        /// </summary>
        private class Authority : IP4671CertificateAuthority
        {
            public readonly RSA Key = RSA.Create();
            public readonly List<string> Domains = new List<string>();
            public static readonly byte[] RootCrl = { 0x30, 0x00 };
            public static readonly byte[] DomainCertificate = { 0x30, 0x03, 0x02, 0x01, 0x07 };

            public byte[] GetCRL(string domainname) => domainname == "root" ? RootCrl : null;
            public CertificateRevocationList DomainRevocations(string domainname)
            {
                Domains.Add(domainname);
                return new CertificateRevocationList
                {
                    IssuerName = new X500DistinguishedName("CN=" + domainname).RawData,
                    IssuerKeyHash = new byte[20],
                    Revocations = new List<CertificateRevocation> { new CertificateRevocation { SerialNumber = 7 } },
                };
            }
            public byte[] DomainSign(object context, string domainname, byte[] tbs, HashAlgorithmName hashalg) => Key.SignData(tbs, hashalg, RSASignaturePadding.Pkcs1);
            public byte[] GetAuthorityCertificate(string domainname, bool createif = false, bool nothrow = false) => domainname == "example.org" ? DomainCertificate : null;

            public X509Certificate2 RootCertificate => throw new NotSupportedException();
            public X509Certificate2 CACertificate => throw new NotSupportedException();
            public X509Certificate2 GetCertificate(CertificatePurpose purpose, string domainname = null, bool wantkey = false, bool nothrow = false) => throw new NotSupportedException();
            public void SetCRL(string domainname, byte[] crlbytes) => throw new NotSupportedException();
            public byte[] CAExportCertificate() => throw new NotSupportedException();
            public byte[] CAExportKey(IPasswordHandle password) => throw new NotSupportedException();
            public void CAImportKey(object argument) => throw new NotSupportedException();
            public byte[] CASign(object context, byte[] tbs, HashAlgorithmName hashalg) => throw new NotSupportedException();
            public CertificateRevocationList CARevocations() => throw new NotSupportedException();
            public byte[] DomainExportKey(string domainname, IPasswordHandle password) => throw new NotSupportedException();
            public void DomainImportKey(string domainname, object argument) => throw new NotSupportedException();
            public void DomainRenew(string domainname) => throw new NotSupportedException();
            public byte[] CertificateRequest(CertificateRequestParameters request) => throw new NotSupportedException();
            public CertificateStatusInfo CertificateStatus(CertificateStatusParameters query) => throw new NotSupportedException();
            public X509Certificate2Collection CertificateSelect(string purpose, CertificateStatusParameters query) => throw new NotSupportedException();
        }

        private readonly Authority _authority = new Authority();
        private readonly HttpServer _server;
        private readonly string _base;

        public DigidTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            _server = new HttpServer { Address = IPAddress.Loopback, Port = port };
            _server.AddHandlerMapping("/crl", new P4671CrlHandler { Authority = _authority });
            _server.AddHandlerMapping("/issuers", new P4671CaIssuersHandler { Authority = _authority });
            _server.Start();
            _base = "http://127.0.0.1:" + port;
        }

        public void Dispose() => _server.Dispose();

        private static (int, string, byte[]) Get(string url)
        {
            using var client = new WebClient();
            try
            {
                var body = client.DownloadData(url);
                return (200, client.ResponseHeaders["Content-Type"], body);
            }
            catch (WebException e) when (e.Response is HttpWebResponse r) { return ((int)r.StatusCode, null, null); }
        }

        [Fact]
        public void DomainCrlIsSignedByTheDomainKey()
        {
            var (status, type, body) = Get(_base + "/crl/Example.org.crl");

            Assert.Equal((200, "application/pkix-crl"), (status, type));
            Assert.Equal(new[] { "example.org" }, _authority.Domains);
            var crl = BERNode.Parse(body);
            var tbs = crl.Nodes[0];
            Assert.True(_authority.Key.VerifyData(tbs.GetOuterBytes(), crl.Nodes[2].GetBitString(), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
            Assert.Equal(7, tbs.Nodes[5].Nodes[0].Nodes[0].GetInt32());
        }

        [Fact]
        public void CrlHandlerServesRootCrlAndRefusesOtherMethods()
        {
            var (status, type, body) = Get(_base + "/crl/root.crl");
            Assert.Equal((200, "application/pkix-crl"), (status, type));
            Assert.Equal(Authority.RootCrl, body);

            using var client = new WebClient();
            var e = Assert.Throws<WebException>(() => client.UploadData(_base + "/crl/root.crl", new byte[0]));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)e.Response).StatusCode);
        }

        [Fact]
        public void IssuersHandlerServesDomainCertificateOr404()
        {
            var (status, type, body) = Get(_base + "/issuers/example.org.cer");
            Assert.Equal((200, "application/pkix-cert"), (status, type));
            Assert.Equal(Authority.DomainCertificate, body);
            Assert.Equal(404, Get(_base + "/issuers/unknown.example.cer").Item1);
        }

        [Fact]
        public void CurvePointRoundTripsThroughItsTextForm()
        {
            var point = new byte[65];
            point[0] = 4;
            point[32] = 0x11;
            point[64] = 0x22;

            var text = CurvePointConverter.EncodePointToURI(point);

            Assert.StartsWith("ecc:c256:0x", text);
            Assert.Equal(point, CurvePointConverter.DecodePointFromURI(ref text));
        }

        [Fact]
        public void FieldElementIsPaddedToThirtyTwoBytesAndLongerIsRefused()
        {
            var element = CurvePointConverter.DecodeFieldElement("0x0102");

            Assert.Equal(32, element.Length);
            Assert.Equal(new byte[] { 1, 2 }, element.Skip(30));
            Assert.Throws<ArgumentException>(() => CurvePointConverter.DecodeFieldElement("0x" + new string('1', 66)));
        }
    }
}
