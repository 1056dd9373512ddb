using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Common;
using Common.Data;
using Communication.Server.DIGID;
using Communication.Server.DIGID.CA;
using Communication.Server.DIGID.OCSP;
using Communication.Server.DIGID.Preferences;
using Communication.Server.HTTP;
using DORLERIA.Security;
using DRATAVEL.Setup;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Serialization.BER;
using Xunit;
using BigInteger = Org.BouncyCastle.Math.BigInteger;

namespace DRATAVELHostProgram.Tests.Communication
{
    /// <summary>
    /// The part of the QUASADEX server that makes the DIGID authority and runs its handlers (not in
    /// the repository): a PostgreSQL database of its own (role cube/cube on 127.0.0.1, or the
    /// Npgsql connection string in CUBE_TEST_PGSQL) with the DIGID schema, the key-container
    /// password file (cubedsca.token) enveloped to a certificate of the user's store, a root the
    /// user trusts with the CA under it, the CA key imported as dsca-import does, and the handlers
    /// in the project's HttpServer. "/hv" is the website of the host being verified.
    /// </summary>
    public sealed class DigidAuthorityHost : IDisposable
    {
        public static string Server => Environment.GetEnvironmentVariable("CUBE_TEST_PGSQL") ?? "Host=127.0.0.1;Username=cube;Password=cube";
        public string Catalog { get; } = "digid_" + Guid.NewGuid().ToString("N").Substring(0, 12);
        public string Directory { get; } = System.IO.Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        public P4671CertificateAuthority Authority { get; }
        public X509Certificate2 Root { get; }
        public X509Certificate2 CA { get; }
        public string Base { get; }
        public string Published;

        private static readonly SecureRandom Random = new SecureRandom();
        private readonly HttpServer _server;
        private readonly X509Certificate2 _token;
        private readonly RSACryptoServiceProvider _tokenkey;

        private class Website : global::Communication.Interfaces.IHttpHandler
        {
            public Func<string> Content;
            public void ProcessRequest(System.Web.HttpContextBase context) => context.Response.Write(Content());
        }

        public DigidAuthorityHost()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Base = "http://127.0.0.1:" + port;

            Execute("postgres", "create database " + Catalog);
            var connect = Connect(Catalog);
            new SqlSchemaInstaller(DbConnectionFactory.GetBinding("Provider=PGSQL;" + Server + ";Database=" + Catalog).GetSchemaHost()).Install(new DigitalIdentityServicesSchema());

            // The password file, enveloped to a certificate whose key is in the user's store. Mono
            // finds a stored certificate's key in the container named after the hash of its
            // to-be-signed part, where certmgr -importKey puts it.
            var (token, tokenpair) = Certificate("CN=DIGID key container protection", null, null, false);
            _token = new X509Certificate2(token.RawData);
            _tokenkey = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = BERNode.Parse(token.RawData).Nodes[0].GetOuterBytes().ToSHA256().ToHex().ToUpperInvariant() });
            _tokenkey.ImportParameters(DotNetUtilities.ToRSAParameters((Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters)tokenpair.Private));
            _tokenkey.PersistKeyInCsp = true;
            Change(StoreName.My, store => store.Add(_token));
            var envelope = new EnvelopedCms(new System.Security.Cryptography.Pkcs.ContentInfo(Encoding.UTF8.GetBytes(Guid.NewGuid().ToString())));
            envelope.Encrypt(new CmsRecipient(SubjectIdentifierType.IssuerAndSerialNumber, _token));
            File.WriteAllBytes(Path.Combine(Directory, "cubedsca.token"), envelope.Encode());

            // A root the user trusts, and the CA under it; its caIssuers location names the host
            // of the DIGID services.
            var (root, rootpair) = Certificate("CN=DIGID Test Root", null, null, true);
            Root = new X509Certificate2(root.RawData);
            Change(StoreName.Root, store => store.Add(Root));
            var aia = new AuthorityInformationAccess(new[]
            {
                new AccessDescription(AccessDescription.IdADOcsp, new GeneralName(GeneralName.UniformResourceIdentifier, Base + "/ocsp/")),
                new AccessDescription(AccessDescription.IdADCAIssuers, new GeneralName(GeneralName.UniformResourceIdentifier, Base + "/issuers/dsca.cer")),
            });
            var (ca, _) = Certificate("CN=DIGID Test CA", "CN=DIGID Test Root", rootpair, true, (X509Extensions.AuthorityInfoAccess, aia));
            CA = new X509Certificate2(ca.RawData);

            try
            {
                // As the handler operation makes it: the authority with its database.
                Authority = new P4671CertificateAuthority { GetConnection = connect, TokenDirectory = new Uri(Directory + "/").AbsoluteUri };
                Authority.CAImportKey(ca);
                Authority.Initialize();

                _server = new HttpServer { Address = IPAddress.Loopback, Port = port };
                _server.AddHandlerMapping("/ca", new P4671CaHandler { Authority = Authority });
                _server.AddHandlerMapping("/issuers", new P4671CaIssuersHandler { Authority = Authority });
                _server.AddHandlerMapping("/crl", new P4671CrlHandler { Authority = Authority });
                _server.AddHandlerMapping("/ocsp", new OcspHandler { Authority = Authority, Prefix = "/ocsp" });
                _server.AddHandlerMapping("/scm", new P4653ScmHandler { Store = new P4653ServiceCredentialStore { GetConnection = connect } });
                _server.AddHandlerMapping("/hv", new Website { Content = () => Published });
                _server.Start();
            }
            catch
            {
                // xunit disposes no fixture whose constructor throws: the root leaves the user's
                // Trust store here.
                Dispose();
                throw;
            }
        }

        public static Func<IDbConnection> Connect(string catalog)
        {
            DbProviderDetector.DetectDrivers();
            return DbConnectionFactory.GetConnectionFactory("Provider=PGSQL;" + Server + ";Database=" + catalog);
        }

        public void Execute(string sql, params object[] values) => Execute(Catalog, sql, values);

        private static void Execute(string catalog, string sql, params object[] values)
        {
            using (var connection = Connect(catalog)())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                for (int i = 0; i < values.Length; ++i)
                    command.AddParameter("@p" + i, values[i]);
                command.ExecuteNonQuery();
            }
        }

        private static void Change(StoreName name, Action<X509Store> change)
        {
            using (var store = new X509Store(name, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                change(store);
            }
        }

        /// <summary>An RSA certificate with its key, signed by the issuer's key or its own.</summary>
        public static (X509Certificate2, AsymmetricCipherKeyPair) Certificate(string subject, string issuer, AsymmetricCipherKeyPair issuerpair, bool ca, params (DerObjectIdentifier, Asn1Encodable)[] extensions)
        {
            var keys = new RsaKeyPairGenerator();
            keys.Init(new KeyGenerationParameters(Random, 2048));
            var pair = keys.GenerateKeyPair();
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
            generator.SetIssuerDN(new X509Name(issuer ?? subject));
            generator.SetSubjectDN(new X509Name(subject));
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddYears(1));
            generator.SetPublicKey(pair.Public);
            generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(ca));
            generator.AddExtension(X509Extensions.SubjectKeyIdentifier, false, new SubjectKeyIdentifier(DigestUtilities.CalculateDigest("SHA1", SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(pair.Public).PublicKeyData.GetBytes())));
            if (ca)
                generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.KeyCertSign | KeyUsage.CrlSign | KeyUsage.DigitalSignature));
            foreach (var (oid, value) in extensions)
                generator.AddExtension(oid, false, value);
            var certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", (issuerpair ?? pair).Private));
            var pfx = new Pkcs12StoreBuilder().Build();
            pfx.SetKeyEntry("key", new AsymmetricKeyEntry(pair.Private), new[] { new X509CertificateEntry(certificate) });
            using (var stream = new MemoryStream())
            {
                pfx.Save(stream, "pw".ToCharArray(), Random);
                var made = new X509Certificate2(stream.ToArray(), "pw", X509KeyStorageFlags.Exportable);
                // Mono loses a key one of whose private parameters begins with a zero byte where it
                // writes the key itself (the CA's PFX container, the token's key in the user's
                // store): such a key is made again.
                if (!new X509Certificate2(made.Export(X509ContentType.Pfx, "pw"), "pw").HasPrivateKey)
                    return Certificate(subject, issuer, issuerpair, ca, extensions);
                return (made, pair);
            }
        }

        public void Dispose()
        {
            _server?.Dispose();
            Change(StoreName.Root, store => store.Remove(Root));
            Change(StoreName.My, store => store.Remove(_token));
            _tokenkey.PersistKeyInCsp = false;
            _tokenkey.Clear();
            Type.GetType("Npgsql.NpgsqlConnection, Npgsql").GetMethod("ClearAllPools").Invoke(null, null);
            Execute("postgres", "drop database if exists " + Catalog);
            System.IO.Directory.Delete(Directory, true);
        }
    }

    public class DigidAuthorityTests : IClassFixture<DigidAuthorityHost>
    {
        private readonly DigidAuthorityHost _host;

        public DigidAuthorityTests(DigidAuthorityHost host) => _host = host;

        private static (int, string) Send(WebClient client, Func<WebClient, byte[]> send)
        {
            try
            {
                return (200, Encoding.UTF8.GetString(send(client)));
            }
            catch (WebException e) when (e.Response is HttpWebResponse r)
            {
                using (var reader = new StreamReader(r.GetResponseStream()))
                    return ((int)r.StatusCode, reader.ReadToEnd());
            }
        }

        /// <summary>Host verification in its two steps, by the setup's client; gives the token it activates.</summary>
        private string VerifyHost()
        {
            var hv = new P4989HostVerificationClient { Location = new Uri(_host.Base + "/ca"), ServiceURL = _host.Base + "/hv/" };
            hv.Initiate().Wait();
            Assert.Equal(("127.0.0.1", "X4989-19.txt"), (hv.Response.NameRequested, hv.Response.VerificationFileName));
            _host.Published = hv.Response.VerificationCode;
            hv.Verify().Wait();
            return hv.AccessToken;
        }

        /// <summary>
        /// The repository setup's certificate request for host 127.0.0.1: host verification, then
        /// the signing request; gives the chain, the host certificate first with its key.
        /// </summary>
        private X509Certificate2Collection IssueHostCertificate()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using var request = new CUBERepositoryCertReq { CertificateServiceLocation = new Uri(_host.Base + "/ca"), HostName = "127.0.0.1", HostIPAddress = "127.0.0.1", HostPort = port, NumberOfBits = 1024 };
            return request.RequestCertificate().Result;
        }

        [Fact]
        public void CaHandlerIssuesTheVerifiedHostItsCertificateInItsDomain()
        {
            var chain = IssueHostCertificate().Cast<X509Certificate2>().ToArray();

            Assert.Equal(new[] { "CN=127.0.0.1", "CN=0.0.1", _host.CA.Subject, _host.Root.Subject }, chain.Select(c => c.Subject));
            Assert.True(chain[0].HasPrivateKey);
            Assert.Equal(_host.CA.RawData, chain[2].RawData);
        }

        [Fact]
        public void CaHandlerRefusesANameOfAnotherDomain()
        {
            var request = new P4671CertificateRequest { UserName = "repo.example.test", Location = new Uri(_host.Base + "/ca"), AccessToken = VerifyHost(), PrivateKey = new RSACryptoServiceProvider(1024) }
                .WithRepository("https://repo.example.test:4712/");

            var error = Assert.Throws<AggregateException>(() => request.Execute().Wait()).InnerException;
            Assert.True(error.Message.Contains("E4988-13: access token of 127.0.0.1 does not grant a certificate in domain example.test"), error.Message);
        }

        [Fact]
        public void IssuersHandlerServesTheAuthorityAndRootCertificates()
        {
            using var client = new WebClient();
            Assert.Equal(_host.CA.RawData, client.DownloadData(_host.Base + "/issuers/dsca.cer"));
            Assert.Equal("application/pkix-cert", client.ResponseHeaders["Content-Type"]);
            Assert.Equal(_host.Root.RawData, client.DownloadData(_host.Base + "/issuers/root.cer"));
        }

        private static int Serial(X509Certificate2 certificate) => BERNode.Parse(certificate.RawData).Nodes[0].Nodes[1].GetInt32();

        private void Revoke(X509Certificate2 certificate)
            => _host.Execute("update DIGID_CERTIFICATE_STATUS set Status = 'revoked', RevocationTime = now() at time zone 'utc', RevocationReason = 1 where CertificateID = (select ID from DIGID_CERTIFICATE_DATA where CertificateHash = @p0)", certificate.RawData.ToSHA1());

        [Fact]
        public void CrlHandlerListsARevokedSerialSignedByTheDomainAuthority()
        {
            var revoked = IssueHostCertificate()[0];
            var second = IssueHostCertificate();
            var (kept, domain) = (second[0], second[1]);
            Revoke(revoked);

            using var client = new WebClient();
            var crl = BERNode.Parse(client.DownloadData(_host.Base + "/crl/0.0.1.crl"));

            var tbs = crl.Nodes[0];
            using (var rsa = domain.GetRSAPublicKey())
                Assert.True(rsa.VerifyData(tbs.GetOuterBytes(), crl.Nodes[2].GetBitString(), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            var serials = tbs.Nodes[5].Nodes.Select(r => r.Nodes[0].GetInt32()).ToArray();
            Assert.Contains(Serial(revoked), serials);
            Assert.DoesNotContain(Serial(kept), serials);
        }

        [Fact]
        public void OcspHandlerAnswersRevokedForARevokedSerialAndGoodForAnother()
        {
            var revoked = IssueHostCertificate()[0];
            var second = IssueHostCertificate();
            var (kept, domain) = (second[0], second[1]);
            Revoke(revoked);

            BERNode Request(X509Certificate2 c) => BERNode.CreateSequence(BERNode.CreateSequence(
                BERNode.CreateSequence(BERNode.CreateObjectIdentifier("1.3.14.3.2.26"), new BERNode(UniversalTags.NULL)),
                BERNode.CreateOctetString(domain.SubjectName.RawData.ToSHA1()),
                BERNode.CreateOctetString(domain.PublicKey.EncodedKeyValue.RawData.ToSHA1()),
                BERNode.CreateSignedInteger(Serial(c))));
            var request = BERNode.CreateSequence(BERNode.CreateSequence(BERNode.CreateSequence(Request(revoked), Request(kept))));
            using var client = new WebClient();
            client.Headers["Content-Type"] = "application/ocsp-request";
            var response = BERNode.Parse(client.UploadData(_host.Base + "/ocsp", request.GetOuterBytes()));

            var basic = BERNode.Parse(response.Nodes[1].Nodes[0].Nodes[1].Value);
            using (var rsa = domain.GetRSAPublicKey())
                Assert.True(rsa.VerifyData(basic.Nodes[0].GetOuterBytes(), basic.Nodes[2].GetBitString(), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            var statuses = basic.Nodes[0].Nodes[3].Nodes.Select(r => r.Nodes[1].Tag).ToArray();
            Assert.Equal(new[] { UniversalTags.CS1C, UniversalTags.CS0P }, statuses);
        }

        [Fact]
        public void VoucherCodeReachesTheUserEnvelopedToItsCertificate()
        {
            var issued = IssueHostCertificate()[0];
            const string repository = "https://repository.example.test:4712/";
            using (var db = _host.Authority.OpenDatabase())
            {
                // The voucher's promotion to the user (no code of the repository calls it).
                db.PrepareProcedure("DIGID_P_VoucherPromotionControl");
                db.AddParameter("Action", "promote");
                db.AddParameter("UserName", "127.0.0.1");
                db.AddParameter("DomainName", "0.0.1");
                db.AddParameter("Repository", repository);
                db.AddParameter("VoucherCode", "V-4997-1");
                db.Command.ExecuteNonQuery();
            }

            using var client = new WebClient();
            string Url(string repo) => _host.Base + "/ca?kind=voucher-code&domain=127.0.0.1&certhash=" + issued.GetCertHash().ToHex() + "&repo=" + Uri.EscapeDataString(repo);
            var envelope = new EnvelopedCms();
            envelope.Decode(client.DownloadData(Url(repository)));
            envelope.Decrypt(new X509Certificate2Collection(issued));
            Assert.Equal("V-4997-1", Encoding.UTF8.GetString(envelope.ContentInfo.Content));

            var (status, body) = Send(client, c => c.DownloadData(Url("https://other.example.test:4712/")));
            Assert.Equal(403, status);
            Assert.Contains("E4997-04", body);
        }

        [Fact]
        public void ScmHandlerKeepsACredentialForTheNameOfTheToken()
        {
            var token = VerifyHost();
            var url = _host.Base + "/scm?service=ca&key=" + Encoding.UTF8.GetBytes("signing-key").ToBase32();
            using var client = new WebClient();
            client.Headers["Authorization"] = "Bearer " + token;
            client.UploadData(url, new byte[] { 1, 2, 3 });

            client.Headers["Authorization"] = "Bearer " + token;
            Assert.Equal(new byte[] { 1, 2, 3 }, client.DownloadData(url));
            client.Headers["Authorization"] = "Bearer unknown";
            Assert.Equal(403, Send(client, c => c.DownloadData(url)).Item1);
        }
    }
}
