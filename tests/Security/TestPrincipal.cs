using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using Security;
using Security.Interfaces.KeyStores;
using Security.Interfaces.Principals;

namespace DRATAVELHostProgram.Tests.Security;

/// <summary>
/// Test helper: a principal with its own key store, whose signatures a test can forge. Its
/// certificate is its name and RSA public key; ephemeral keys are Diffie-Hellman values modulo
/// 2^127-1 (Mono has no elliptic curves).
/// </summary>
sealed class TestPrincipal : ISecurityPrincipal, ICertificate, IPrincipalSigner, IPrincipalCertificates, IKeyStoreSecret, IKeyStoreLoad
{
    static readonly BigInteger Prime = BigInteger.Pow(2, 127) - 1;
    static readonly Dictionary<string, BigInteger> Exponents = new();

    readonly RSA _rsa;

    public TestPrincipal(string name, RSA rsa = null)
    {
        Name = name;
        _rsa = rsa ?? new RSACryptoServiceProvider(1024);
    }

    public bool Tampered { get; set; }

    public string Name { get; }
    public string KeyID => Name;
    public bool IsTrustedName => false;
    public bool HasPrivateKey => !((RSACryptoServiceProvider)_rsa).PublicOnly;
    public ICertificate Certificate => this;
    public object Authority { get; set; }
    public object GetService(Type type) => type.IsInstanceOfType(this) ? this : type.IsInstanceOfType(Authority) ? Authority : null;

    // ICertificate
    public object Algorithm => "RSA";
    public bool IsValid => true;
    public bool IsSelfSigned => true;
    public string UPN => Name;
    public string QualifiedName => Name;
    public string CertHashString => Name;
    public object NativeObject => _rsa;
    public object Kind => null;
    public byte[] GetBytes() => Encoding.UTF8.GetBytes(Name + "\n" + _rsa.ToXmlString(false));

    // IPrincipalSigner
    public byte[] CalculateDSASignature(byte[] m)
    {
        var s = _rsa.SignData(m, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        if (Tampered) s[0] ^= 1;
        return s;
    }
    public byte[] CalculateDSASignature(byte[] m, Key signer) => throw new NotSupportedException();
    public bool VerifyDSASignature(byte[] m, byte[] verifydata) => _rsa.VerifyData(m, verifydata, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    public bool VerifyDSASignature(byte[] m, Key signer, byte[] verifydata) => throw new NotSupportedException();

    // IPrincipalCertificates
    public ISecurityPrincipal LoadCertificate(byte[] encoded, object context)
    {
        var text = Encoding.UTF8.GetString(encoded).Split(new[] { '\n' }, 2);
        var rsa = new RSACryptoServiceProvider();
        rsa.FromXmlString(text[1]);
        return new TestPrincipal(text[0], rsa);
    }
    public ISecurityPrincipal InstallCertificate(byte[] cert, Key alpha, byte[] s) => LoadCertificate(cert, null);
    public ICertificate ValidateCertificate(ICertificate c) => throw new NotSupportedException();

    // IKeyStoreSecret
    public Key CreateEphemeral()
    {
        var bytes = new byte[17];
        RandomNumberGenerator.Create().GetBytes(bytes);
        bytes[16] = 0;
        var x = new BigInteger(bytes);
        var key = LoadKey(BigInteger.ModPow(3, x, Prime).ToByteArray());
        lock (Exponents) Exponents[Convert.ToBase64String(key.ID)] = x;
        return key;
    }
    public Key CalculateSecret(Key self, Key peer)
    {
        BigInteger x;
        lock (Exponents) x = Exponents[Convert.ToBase64String(self.ID)];
        return LoadKey(SHA256.Create().ComputeHash(BigInteger.ModPow(new BigInteger(peer.RawData), x, Prime).ToByteArray()));
    }
    public byte[] DeriveSessionKey(Key seph, byte[] tweak = null) => new HMACSHA256(seph.RawData).ComputeHash(tweak ?? new byte[0]);
    public Key CreateStatic(string label) => throw new NotSupportedException();

    // IKeyStoreLoad
    public Key LoadKey(object argument)
    {
        var raw = (byte[])argument;
        return new Key { RawData = raw, ID = SHA256.Create().ComputeHash(raw) };
    }
    public void Delete(Key key)
    {
        lock (Exponents) Exponents.Remove(Convert.ToBase64String(key.ID));
    }
    public Key Open(byte[] keyid) => throw new NotSupportedException();
    public Key OpenStatic(string label) => throw new NotSupportedException();
    public Key Import(Key hkey) => throw new NotSupportedException();
    public byte[] Export(Key key, object format) => throw new NotSupportedException();
    public void Save(Key key, string label) => throw new NotSupportedException();
    public void SetExportable(Key key, bool exportable) => throw new NotSupportedException();
    public bool IsExportable(Key key) => false;
    public bool IsPersisted(Key key) => false;
    public bool HasLabel(Key key, string label) => false;
    public void RemoveLabel(Key key, string label) => throw new NotSupportedException();
}
