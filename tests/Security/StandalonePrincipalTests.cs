using Security;
using Security.Configuration;
using Security.Interfaces;
using Security.Interfaces.Authentication;
using Security.Interfaces.KeyStores;
using Security.KeyStores;
using Xunit;

namespace DRATAVELHostProgram.Tests.Security;

public class StandalonePrincipalTests
{
    static ISecurityPrincipal Principal(string name)
    {
        var store = new KeyStoreFactory().CreateKeyStore(new KeyStoreParameters(new DefaultVolatileKeyStoreConfiguration()) { Label = name });
        return PrincipalFactory.CreateCertificatePrincipal(store, CertificateFactory.CreateSelfSignedECICertificate(store, store.CreateStatic(name), name));
    }

    [Fact]
    public void ECAPHandshakeBetweenSelfSignedECICPrincipalsAgreesOnOneSecret()
    {
        var host = Principal("host.example.org");
        var client = new AuthenticationFactory(Principal("alice@example.org")).CreateClient();
        var server = new AuthenticationFactory(host).CreateServer(host);

        var m = client.Process(null);
        for (var sides = new[] { server, client }; m != null; Array.Reverse(sides))
            m = sides[0].Process(m);

        Assert.True(client.IsReady && server.IsReady);
        Assert.Equal("alice@example.org", ((ISecurityPrincipal)((IAuthenticationContextSession)server).SessionInfo.RemoteIdentity).Certificate.UPN);
        Assert.Equal(client.DeriveKey(new byte[] { 1 }), server.DeriveKey(new byte[] { 1 }));
    }
}
