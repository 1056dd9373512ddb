using System.Security.Cryptography;
using BRIVOTEC.Security.Implementation;
using BRIVOTEC.Security.X4036;
using Xunit;

namespace DRATAVELHostProgram.Tests.BRIVOTEC;

public class X4036AuthenticationTests
{
    [Fact]
    public void ClientAndServerDeriveTheSameSessionKey()
    {
        var security = new X4036SecurityProvider();
        var client = new X4036AuthenticationContext(security, true, security.Load(RSA.Create(2048)));
        var server = new X4036AuthenticationContext(security, false, security.Load(RSA.Create(2048)));

        // commitment -> challenge -> response -> ticket, then the client has nothing to send.
        var message = client.Transact(null);
        message = server.Transact(message);
        message = client.Transact(message);
        message = server.Transact(message);
        Assert.Null(client.Transact(message));

        Assert.True(client.IsAuthenticated && server.IsAuthenticated);
        Assert.Equal(client.DeriveSessionKey(new byte[] { 1 }), server.DeriveSessionKey(new byte[] { 1 }));
    }
}
