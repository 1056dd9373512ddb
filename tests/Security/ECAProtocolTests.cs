using Security;
using Security.Interfaces.Authentication;
using Xunit;

namespace DRATAVELHostProgram.Tests.Security;

public class ECAProtocolTests
{
    static (IAuthenticationContext2 client, IAuthenticationContext2 server) Contexts(TestPrincipal client, TestPrincipal server)
    {
        return (new AuthenticationFactory(client).CreateClient(), new AuthenticationFactory(server).CreateServer(server));
    }

    /// <summary>
    /// Runs the messages between the two sides until neither has anything to send.
    /// </summary>
    static void Exchange(IAuthenticationContext2 client, IAuthenticationContext2 server)
    {
        var m = client.Process(null);
        for (var sides = new[] { server, client }; m != null; Array.Reverse(sides))
            m = sides[0].Process(m);
    }

    [Fact]
    public void HandshakeAuthenticatesBothSidesUnderOneSecret()
    {
        var (client, server) = Contexts(new TestPrincipal("alice@example.org"), new TestPrincipal("host.example.org"));

        Exchange(client, server);

        Assert.True(client.IsReady);
        Assert.True(server.IsReady);
        Assert.Equal("host.example.org", ((ISecurityPrincipal)((IAuthenticationContextSession)client).SessionInfo.RemoteIdentity).Name);
        Assert.Equal("alice@example.org", ((ISecurityPrincipal)((IAuthenticationContextSession)server).SessionInfo.RemoteIdentity).Name);
        Assert.Equal(client.DeriveKey(new byte[] { 1 }), server.DeriveKey(new byte[] { 1 }));
    }

    [Fact]
    public void ResponseWithAForgedSignatureIsRefused()
    {
        var (client, server) = Contexts(new TestPrincipal("alice@example.org") { Tampered = true }, new TestPrincipal("host.example.org"));

        var error = Assert.ThrowsAny<Exception>(() => Exchange(client, server));
        Assert.Equal("SecuritySignatureException", error.GetType().Name);
        Assert.False(server.IsReady);
    }
}
