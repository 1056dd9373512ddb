using System.Security.Cryptography;
using Security.P5191;
using Xunit;

namespace DRATAVELHostProgram.Tests.Security;

public class P5191Tests
{
    static IP5191Credential Credential(string name) =>
        P5191Factory.CreateCredential(new RSACryptoServiceProvider(1024), new P5191CredentialAttributes { NetworkName = name, Timestamp = DateTime.UtcNow });

    [Fact]
    public async Task HandshakeCompletesBothSidesWithTheSameSessionKey()
    {
        var client = P5191Factory.CreateContext(Credential("client"), false);
        var host = P5191Factory.CreateContext(Credential("host"), true);
        client.ValidateCredential = c => c.Export().Attributes.NetworkName == "host";
        host.ValidateCredential = c => c.Export().Attributes.NetworkName == "client";

        var commitment = await client.Transact(null);
        var challenge = await host.Transact(commitment);
        var response = await client.Transact(challenge);
        var ticket = await host.Transact(response);
        Assert.Null(await client.Transact(ticket));

        Assert.True(client.IsCompleted && host.IsCompleted);
        Assert.Equal("host", client.RemoteCredential.Export().Attributes.NetworkName);
        Assert.Equal(client.DeriveSessionKey(false, new byte[] { 7 }), host.DeriveSessionKey(true, new byte[] { 7 }));
    }

    [Fact]
    public async Task HostRefusesAClientWhoseCredentialItDoesNotAccept()
    {
        var client = P5191Factory.CreateContext(Credential("client"), false);
        var host = P5191Factory.CreateContext(Credential("host"), true);
        client.ValidateCredential = c => true;
        host.ValidateCredential = c => false;

        var response = await client.Transact(await host.Transact(await client.Transact(null)));

        var error = await Assert.ThrowsAsync<P5191Exception>(() => host.Transact(response));
        Assert.False(host.IsCompleted);
        Assert.Same(error, host.Error);
    }
}
