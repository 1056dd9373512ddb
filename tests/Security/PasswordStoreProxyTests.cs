using Common;
using Security;
using Security.Interfaces;
using Security.Interfaces.KeyStores;
using Security.Serialization;
using Security.Serialization.Proxies;
using Security.Serialization.Stubs;
using Xunit;

namespace DRATAVELHostProgram.Tests.Security;

public class PasswordStoreProxyTests
{
    /// <summary>
    /// A terminal that hands each request to the stub; its store answers with c's identifier and ph1.
    /// </summary>
    sealed class Loopback : IRemotePrincipalTerminal, IServiceProvider, IPasswordStore
    {
        public object Transact(object request) => new StubForIPasswordStore(this).Transact((ServiceRequest)request);
        public object GetService(Type type) => this;
        public Key ComputePasswordVerificationKey(Key c, byte[] ph1) => new Key { ID = c.ID.Concat(ph1).ToArray() };
        public void BeginPasswordActivation(byte[] ph1, Key c, Key seph, out byte[] r, out byte[] s) => throw new NotSupportedException();
        public Key DecryptPasswordActivation(Key c, Key seph, byte[] c1, byte[] c2) => throw new NotSupportedException();
        public void ContinuePasswordActivation(byte[] ph1, Key c, Key seph, string ac, out byte[] r) => throw new NotSupportedException();
        public bool VerifyPasswordActivation(Key c, Key key, Key seph, string ac, byte[] ver) => throw new NotSupportedException();
        public Key Decrypt(Key key, byte[] c1, byte[] c2) => throw new NotSupportedException();
        public void CreatePasswordVerifier(byte[] ph1, Key c, Key seph, out byte[] r, out byte[] s) => throw new NotSupportedException();
        public bool VerifyPasswordLogin(Key c, Key key, byte[] r, byte[] s) => throw new NotSupportedException();
    }

    [Fact]
    public void VerificationKeyReachesTheStoreWithBothArguments()
    {
        var proxy = new ProxyForIPasswordStore(new Loopback(), "store");

        var key = proxy.ComputePasswordVerificationKey(new Key { ID = new byte[] { 1, 2 } }, new byte[] { 3 });

        Assert.Equal(new byte[] { 1, 2, 3 }, key.ID);
    }
}
