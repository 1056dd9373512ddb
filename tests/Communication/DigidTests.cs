using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Communication.Server.DIGID;
using Communication.Server.DIGID.Abstract;
using Communication.Server.DIGID.Commands;
using Communication.Server.DIGID.Conversion;
using Communication.Server.DIGID.OCSP;
using Communication.Server.HTTP;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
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
        /// An authority whose root has a fixed CRL and whose domain example.org has a fixed certificate.
        /// </summary>
        private class Authority : IP4671CertificateAuthority
        {
            public static readonly byte[] RootCrl = { 0x30, 0x00 };
            public static readonly byte[] DomainCertificate = { 0x30, 0x03, 0x02, 0x01, 0x07 };

            public byte[] GetCRL(string domainname) => domainname == "root" ? RootCrl : null;
            public CertificateRevocationList DomainRevocations(string domainname) => throw new NotSupportedException();
            public byte[] DomainSign(object context, string domainname, byte[] tbs, HashAlgorithmName hashalg) => throw new NotSupportedException();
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
            /// <summary>
            /// Serial 7 is revoked (key compromise), serial 9 unknown, any other good; the OCSP
            /// responder is a self-signed certificate with its key.
            /// </summary>
            public static readonly DateTime RevocationTime = new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Utc);
            public X509Certificate2 Responder;
            public CertificateStatusInfo CertificateStatus(CertificateStatusParameters query) => query.SerialNumber.Last() switch
            {
                7 => new CertificateStatusInfo { Code = CertificateStatusCode.revoked, RevocationTime = RevocationTime, RevocationReason = 1 },
                9 => new CertificateStatusInfo { Code = CertificateStatusCode.unknown },
                _ => new CertificateStatusInfo { Code = CertificateStatusCode.good },
            };
            public X509Certificate2Collection CertificateSelect(string purpose, CertificateStatusParameters query) => new X509Certificate2Collection(Responder);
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
            _server.AddHandlerMapping("/ocsp", new OcspHandler { Authority = _authority });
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

        private static X509Certificate2 CreateResponder()
        {
            var keys = new RsaKeyPairGenerator();
            keys.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            var pair = keys.GenerateKeyPair();
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.One);
            generator.SetIssuerDN(new X509Name("CN=ocsp.example.org"));
            generator.SetSubjectDN(new X509Name("CN=ocsp.example.org"));
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(1));
            generator.SetPublicKey(pair.Public);
            var certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", pair.Private));
            var store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("responder", new AsymmetricKeyEntry(pair.Private), new[] { new X509CertificateEntry(certificate) });
            using var pfx = new MemoryStream();
            store.Save(pfx, "pw".ToCharArray(), new SecureRandom());
            return new X509Certificate2(pfx.ToArray(), "pw", X509KeyStorageFlags.Exportable);
        }

        [Fact]
        public void OcspAnswersTheStatusTheAuthorityGivesForEachSerial()
        {
            _authority.Responder = CreateResponder();
            var key = _authority.Responder.GetRSAPublicKey();
            BERNode Request(int serial) => BERNode.CreateSequence(BERNode.CreateSequence(
                BERNode.CreateSequence(BERNode.CreateObjectIdentifier("1.3.14.3.2.26"), new BERNode(UniversalTags.NULL)),
                BERNode.CreateOctetString(new byte[20]), BERNode.CreateOctetString(new byte[20]), BERNode.CreateSignedInteger(serial)));
            var request = BERNode.CreateSequence(BERNode.CreateSequence(BERNode.CreateSequence(Request(7), Request(8), Request(9))));

            using var client = new WebClient();
            client.Headers["Content-Type"] = "application/ocsp-request";
            var response = BERNode.Parse(client.UploadData(_base + "/ocsp", request.GetOuterBytes()));

            Assert.Equal("application/ocsp-response", client.ResponseHeaders["Content-Type"]);
            var basic = BERNode.Parse(response.Nodes[1].Nodes[0].Nodes[1].Value);
            Assert.True(key.VerifyData(basic.Nodes[0].GetOuterBytes(), basic.Nodes[2].GetBitString(), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            var statuses = basic.Nodes[0].Nodes[3].Nodes.Select(r => r.Nodes[1]).ToArray();
            Assert.Equal(new[] { UniversalTags.CS1C, UniversalTags.CS0P, UniversalTags.CS2P }, statuses.Select(n => n.Tag));
            Assert.Equal("20260304050607Z", Encoding.ASCII.GetString(statuses[0].Nodes[0].Value));
            Assert.Equal(1, statuses[0].Nodes[1].Nodes[0].GetInt32());
        }

        /// <summary>
        /// The execution target of the pairing manager: it numbers the handles and runs no command.
        /// </summary>
        private sealed class HandleTarget : global::QUASADEX.Interfaces.IExecutionTargetHandles
        {
            private long _handles;
            public long GetHandle(object value) => ++_handles;
            public void ReleaseHandle(object value) { }
            public object GetObject(global::QUASADEX.IExecutionContext ec, long handle) => throw new NotSupportedException();
            public void ReportHandleWasShutdown(object value) { }
            public object[] EnumerateHandles(global::QUASADEX.IExecutionContext ec, Type iffilter = null) => new object[0];
            public object Execute(object command, global::QUASADEX.Interfaces.ExecutionOptions options = null) => throw new NotSupportedException();
            public bool IsTerminated => false;
            public global::QUASADEX.SessionIdentifier TargetIdentifier => global::QUASADEX.SessionIdentifier.Zero;
            public string URI => "quasadex:test";
            public void Dispose() { }
        }

        [Fact]
        public void PairingRedirectsOnlyToTheInvitingHost()
        {
            var manager = new OpenIdentityPairingManager(new HandleTarget());
            var referrer = new Uri("http://localhost:8080/app");

            var own = manager.AcquirePairingHandle("localhost", false, referrer,
                new System.Collections.Specialized.NameValueCollection { ["redirect_uri"] = "http://localhost:8080/app/done" });
            Assert.Equal("http://localhost:8080/app/done", own.Inviter.RedirectURL);
            Assert.Equal("http://localhost:8080/app", own.Inviter.CancelURL);

            var other = manager.AcquirePairingHandle("localhost", true, referrer,
                new System.Collections.Specialized.NameValueCollection { ["redirect_uri"] = "https://example.org/done", ["cancel_uri"] = "https://example.org/" });
            Assert.Equal("https://localhost/token", other.Inviter.RedirectURL);
            Assert.Equal("https://localhost/", other.Inviter.CancelURL);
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
