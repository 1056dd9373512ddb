using System.IO;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using DORLERIA;
using DORLERIA.Changes;
using DORLERIA.Collections;
using DORLERIA.Extensions;
using DORLERIA.Manifest;
using DORLERIA.Security;
using DORLERIA.Shell;
using DORLERIA.Streams;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Security.Context;
using Xunit;

namespace DRATAVELHostProgram.Tests.DORLERIA;

// The shell resets the static DORLERIA configuration, which the device certificate test sets.
[Collection("DORLERIAConfiguration")]
public class ManifestBuilderTests
{
    // Builds a repository manifest with the publish instruction's builder and the shell's repository
    // locator; the template is checked against the embedded ManifestSchema.xsd. The builder is given
    // no workspace: only one shell per process may register one (see ShellTests).
    [Fact]
    public void BuildsAndRereadsARepositoryManifest()
    {
        var shell = new DORLERIAShellProgram();
        using (var ic = shell.CreateInstructionContext())
        {
            var repository = ic.GetRepository("https://repo.example.org/");
            var builder = new DORLERIAManifestBuilder().WithRepository(repository);
            builder.Kind = ManifestKind.Repository;
            builder.SetPropertyText("Owner", "alice");

            builder.Validate();

            var text = builder.ManifestToPublish.ToDebugString();
            var reread = XmlManifestFactory.Read(new MemoryStream(Encoding.UTF8.GetBytes(text)));
            Assert.Equal(ManifestKind.Repository, reread.Template);
            Assert.Equal("alice", reread.GetPropertyText("Owner"));
            Assert.Equal(repository.Location, reread.PublicationIdentifier);
        }
    }

    // Builds a user manifest for a CA-issued author, as the shell and the setup publish one; its
    // certificate.p7b is read back through the certificate loader the publisher and resolver use.
    [Fact]
    public async Task UserManifestCarriesTheAuthorsChainThatTheLoaderReadsBack()
    {
        var shell = new DORLERIAShellProgram();
        using (var ic = shell.CreateInstructionContext())
        {
            var chain = IssueChain("bob@example.org");
            // Queued ahead of the chain check.
            _ = PfxRootCertificates.Instance.SetTrustedRoot(chain[1]);
            var builder = new DORLERIAManifestBuilder { Kind = ManifestKind.User, Author = ic.Protection.OpenCredential(chain) };
            builder.Validate();

            // The published folder holds the change set's files, as the manifest cache reads it.
            var self = new Change("bob", Template.directory);
            foreach (var file in builder.ChangeSet.Elements)
                self.AddElement(file);
            // The shell's collection manager, set up as the shell does but not registered: a
            // process registers one shell workspace (see ShellTests).
            var collections = new DORLERIAWorkspace { Protection = ic.Protection, Certificates = ic.Certificates };
            var loaded = await collections.LoadCertificate(new BuiltManifestEntry(builder.ManifestToPublish, self));

            Assert.Equal("bob@example.org", loaded.UserName);
            Assert.Equal(chain[0].RawData, loaded.GetX509Certificate2(false).RawData);
        }
    }

    private class BuiltManifestEntry : IManifestEntry
    {
        public BuiltManifestEntry(IPublicationManifest manifest, Change self) { Manifest = manifest; Self = self; }
        public ChangeSet ChangeSet => null;
        public string[] Path => new string[0];
        public IServiceProvider Parent => null;
        public IPublicationManifest Manifest { get; }
        public Change Self { get; }
        public IManifestSource Source => null;
        public bool WasDiscarded => false;
        public Task IsReady() => Task.CompletedTask;
        public Task<Stream> ReadContent(IEnumerable<string> relativepath) => Task.FromResult(DORLERIAStreamFactory.OpenFile(Self.ExtractChange(relativepath.ToArray())));
    }

    // A user certificate (RFC 822 name as subject) issued by a CA certificate, end certificate first.
    private static X509Certificate2Collection IssueChain(string user)
    {
        var keys = new RsaKeyPairGenerator();
        keys.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
        var cakey = keys.GenerateKeyPair();
        var userkey = keys.GenerateKeyPair();
        X509Certificate2 Issue(string subject, AsymmetricKeyParameter key, string issuer, bool ca)
        {
            var g = new X509V3CertificateGenerator();
            g.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
            g.SetSubjectDN(new X509Name(subject));
            g.SetIssuerDN(new X509Name(issuer));
            g.SetNotBefore(DateTime.UtcNow.AddHours(-1));
            g.SetNotAfter(DateTime.UtcNow.AddDays(1));
            g.SetPublicKey(key);
            g.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(ca));
            return new X509Certificate2(g.Generate(new Asn1SignatureFactory("SHA256WithRSA", cakey.Private)).GetEncoded());
        }
        return new X509Certificate2Collection(new[] { Issue("CN=" + user, userkey.Public, "CN=Test CA", false), Issue("CN=Test CA", cakey.Public, "CN=Test CA", true) });
    }
}
