namespace Security.KeyStores
{
using System.Security.Cryptography;

// --------------------------------------
// implementation: shared secret of a key agreement, held by the store only [StandardKeyStore]
//     its handle carries no key data, the identifier is the SHA-256 of the secret
// --------------------------------------
public class SecretKeyObject : KeyObject
{
    readonly byte[] _secret;

    public SecretKeyObject(KeyStore store, byte[] secret) : base(store)
    {
        _secret = secret;
        KeyID = SHA256.Create().ComputeHash(secret);
    }

    public byte[] Secret => _secret;

    public override bool HasPrivate => true;

    public override Key GetKey() => new Key { ID = KeyID, HasPrivate = true };

    protected override byte[] ExportPublic() => null;

    protected override byte[] ExportPrivate() => _secret;

    public override void Merge(KeyObject oseo)
    {
    }
}
}
