using System.Security.Cryptography;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Security;
using BRIVOTEC.Security.Data;
using Xunit;

namespace DRATAVELHostProgram.Tests.BRIVOTEC;

public class CubeNetCertificateStoreTests
{
    static CubeNetCertificateStoreTests()
    {
        NetworkAddressManager.Security.SetDefaultKey(RSA.Create(2048));
    }

    // A store holding one certificate on the subject, signed by the issuer's own key with the vote.
    private static CubeNetCertificateStore Signed(NetworkAddress issuer, NetworkAddress subject, CertificateDisposition vote)
    {
        var store = new CubeNetCertificateStore(NetworkAddressManager.Security);
        store.RegisterCertificate(NetworkAddressManager.Security.CreateCertificate(issuer.PublicKey, subject, vote, null));
        return store;
    }

    [Fact]
    public void ContainsAnswersTheIssuersStoredVote()
    {
        var issuer = NetworkAddressManager.ComputeAddress(null, RSA.Create(2048));
        var subject = NetworkAddressManager.AllocateAddress("S");

        Assert.True(Signed(issuer, subject, CertificateDisposition.Accept).Contains(issuer, subject));
        Assert.False(Signed(issuer, subject, CertificateDisposition.Disabled).Contains(issuer, subject));
    }

    [Fact]
    public void PeerCertificatesCarryTheSignersStoredVote()
    {
        var issuer = NetworkAddressManager.ComputeAddress(null, RSA.Create(2048));
        var subject = NetworkAddressManager.AllocateAddress("S");

        var peer = Assert.Single(Signed(issuer, subject, CertificateDisposition.Disabled).GetPeerCertificates(issuer));
        Assert.Equal(CertificateDisposition.Disabled, peer.Disposition);
    }
}
