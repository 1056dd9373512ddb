using System.Security.Cryptography;
using Security.X509;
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
}
