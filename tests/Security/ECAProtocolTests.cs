using Security;
using Security.Configuration;
using Security.ECAP;
using Security.Interfaces;
using Security.Interfaces.Authorities;
using Security.Interfaces.Authentication;
using Security.Interfaces.KeyStores;
using Security.KeyStores;
using Xunit;

namespace DRATAVELHostProgram.Tests.Security;

public class ECAProtocolTests
{
    /// <summary>
    /// A principal of its own self-signed ECIC certificate on the standard (volatile) key store.
    /// </summary>
    static ISecurityPrincipal Principal(string name)
    {
        var store = new KeyStoreFactory().CreateKeyStore(new KeyStoreParameters(new DefaultVolatileKeyStoreConfiguration()) { Label = name });
        return PrincipalFactory.CreateCertificatePrincipal(store, CertificateFactory.CreateSelfSignedECICertificate(store, store.CreateStatic(name), name));
    }

    static (IAuthenticationContext2 client, IAuthenticationContext2 server) Contexts(ISecurityPrincipal client, ISecurityPrincipal server)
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
        var (client, server) = Contexts(Principal("alice@example.org"), Principal("host.example.org"));

        Exchange(client, server);

        Assert.True(client.IsReady);
        Assert.True(server.IsReady);
        Assert.Equal("host.example.org", ((ISecurityPrincipal)((IAuthenticationContextSession)client).SessionInfo.RemoteIdentity).Certificate.UPN);
        Assert.Equal("alice@example.org", ((ISecurityPrincipal)((IAuthenticationContextSession)server).SessionInfo.RemoteIdentity).Certificate.UPN);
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

public class ECAPEnrolmentTests
{
    /// <summary>
    /// Test helper: an authority that asks for one activation code and issues its own kind of
    /// certificate.
    /// </summary>
    sealed class TestAuthority : IPrincipalAuthority
    {
        public string Code;
        public byte[] Published;
        public string ValidateSubscriberName(ISecurityProtocolTerminal context, string name) => name.Contains("@") ? name : null;
        public bool IsActivationRequired(ISecurityProtocolTerminal context, string name) => true;
        public object SendActivationCode(ISecurityProtocolTerminal context, string name) => Code = "4711";
        public bool ValidateActivationCode(ISecurityProtocolTerminal context, string ac) => ac == Code;
        public string QueryActivationCode(ISecurityProtocolTerminal context) => Code;
        public ICertificate Issue(ISecurityProtocolTerminal context, string name, Key alpha, out byte[] s)
        {
            s = alpha.ID;
            return new TestPrincipal(name);
        }
        public void Publish(ISecurityProtocolTerminal context, byte[] certdata) => Published = certdata;
    }

    [Fact]
    public void AnonymousSubscriberGetsACertificateAfterTheActivationCode()
    {
        var authority = new TestAuthority();
        var client = new ECAProtocolFactory().CreateAnonymous(new TestPrincipal("anonymous"));
        var server = new ECAProtocolFactory().CreateAuthority(new TestPrincipal("authority.example.org") { Authority = authority });
        client.SetParameter("SubscriberName", "bob@example.org");

        var challenge = server.Process(client.Start());
        var status = server.Process(client.Process(challenge));
        Assert.Null(client.Process(status));
        Assert.Equal(SecurityProtocolDisposition.activation, client.Disposition);

        client.SetParameter("ActivationCode", "4711");
        var issued = server.Process(client.Start());
        var ticket = server.Process(client.Process(issued));
        Assert.Null(client.Process(ticket));

        Assert.Equal(SecurityProtocolDisposition.ready, client.Disposition);
        Assert.Equal(SecurityProtocolDisposition.ready, server.Disposition);
        Assert.Equal("bob@example.org", ((ISecurityPrincipal)client.GetResult("NewPrincipal")).Name);
        Assert.Equal(((ISecurityPrincipal)client.GetResult("NewPrincipal")).GetEncodedCertificate(), authority.Published);
    }
}
