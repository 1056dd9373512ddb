using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Security.X509;
using Security.X509.Extensions;
using Serialization.BER;
using Xunit;

namespace DRATAVELHostProgram.Tests.Security;

public class X509CertificateBuilderTests
{
    [Fact]
    public void SelfSignedCertificateLoadsBackWithItsNameAndKey()
    {
        var builder = new X509CertificateBuilder { UPN = "test.example.org" };

        var created = builder.Create();
        var loaded = (X50XCertificate)builder.Load(created.GetBytes());

        Assert.True(created.Native.HasPrivateKey);
        Assert.Equal("test.example.org", loaded.Name);
        Assert.True(loaded.IsSelfSigned);
        Assert.Contains(loaded.Extensions, e => e.ID.ToString() == "2.5.29.17");
        // The signature is its own key's over the encoded content.
        var root = BERNode.Parse(loaded.GetBytes());
        var key = (RSA)loaded.Native.PublicKey.Key;
        Assert.True(key.VerifyData(root.Nodes[0].GetOuterBytes(), root.Nodes[2].GetBitString(), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
    }

    [Fact]
    public void VersionOneCertificateLoadsWithItsKey()
    {
        // an openssl self-signed certificate without the optional version field
        var encoded = Convert.FromBase64String("MIIBtjCCAR8CFEpKBVwhwCIKAPVhhV2KozyZE7N5MA0GCSqGSIb3DQEBCwUAMBkxFzAVBgNVBAMMDnYxLmV4YW1wbGUub3JnMCAXDTI2MTIxNDE4MjEzMFoYDzIxMjYxMTIwMTgyMTMwWjAZMRcwFQYDVQQDDA52MS5leGFtcGxlLm9yZzCBnzANBgkqhkiG9w0BAQEFAAOBjQAwgYkCgYEA9sYN1EAcjMwcN1Xph2JMkdmW+IAUocdap7F1rN7PLu7jcbJBqEXyu3jvgdsTVGvwmiSGaJxlNu9IexWNQt3eUxtlpT4bxTLruxPUS6kpshjhXbUm6JkXVAsHSqbAi4Y4ylydnASi2f+LkrcK5KTbatiiq2XeQGspcWKy5fKuNAMCAwEAATANBgkqhkiG9w0BAQsFAAOBgQCbNOXSNT/h6YkyaEtaOZXHbaZXlPJgeCPFlnc34KMlzBzzeFXtjef3xNK4cZhwkAtPSxRAIF0tg1HtFhD2IsaHHFE8vZOGrIhZ3FAgzzmLUSGFfrbEcAUo7JUNU58mqMr9HQPt2ak4EVuzcsuU2slq8ZZz3G8OP6J8T4gfjMfibQ==");

        var loaded = (X50XCertificate)new X509CertificateBuilder().Load(encoded);

        Assert.Equal("v1.example.org", loaded.Name);
        Assert.Equal(BERNode.Parse(encoded).Nodes[0].Nodes[5].GetOuterBytes(), loaded.KeyInfo.ToNode().GetOuterBytes());
    }

    [Fact]
    public void PasswordProtectedContainerLoadsItsCertificate()
    {
        var created = new X509CertificateBuilder { UPN = "pfx.example.org" }.Create();

        var loaded = new CapiCertificate(created.Native.Export(X509ContentType.Pfx, "secret"), "secret");

        Assert.Equal("pfx.example.org", loaded.Name);
        Assert.Equal(SHA256.Create().ComputeHash(created.Native.RawData), loaded.CertificateID);
    }

    [Fact]
    public void SubjectAlternativeNameReadFromACertificateEncodesItsNamesAgain()
    {
        var loaded = (X50XCertificate)new X509CertificateBuilder().Load(new X509CertificateBuilder { UPN = "san.example.org" }.Create().GetBytes());
        var raw = loaded.Extensions.First(e => e.ID.ToString() == "2.5.29.17").RawData;

        var san = new SubjectAlternativeNameExtension { RawData = raw };

        Assert.Equal("san.example.org", san.Names.Single().ToString());
        Assert.Equal(raw, san.RawData);
    }
}
