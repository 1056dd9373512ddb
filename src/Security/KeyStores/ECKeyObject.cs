namespace Security.KeyStores
{
using System;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Security.Exceptions;

// --------------------------------------
// implementation: P-256 key object of the standard key-store [StandardKeyStore]
//     the key identifier is the SHA-256 of the compressed public point
// --------------------------------------
public class ECKeyObject : KeyObject
{
    internal static readonly X9ECParameters Curve = ECNamedCurveTable.GetByName("P-256");
    internal static readonly ECDomainParameters Domain = new ECDomainParameters(Curve);
    static readonly SecureRandom _random = new SecureRandom();

    BigInteger _d;

    public ECKeyObject(KeyStore store, BigInteger d, ECPoint q) : base(store)
    {
        _d = d;
        Q = (q ?? Domain.G.Multiply(d)).Normalize();
        KeyID = System.Security.Cryptography.SHA256.Create().ComputeHash(Q.GetEncoded(true));
    }

    // a new key pair, the private value in [1, n-1]
    public static ECKeyObject Generate(KeyStore store)
    {
        var d = new BigInteger(Domain.N.BitLength, _random).Mod(Domain.N.Subtract(BigInteger.One)).Add(BigInteger.One);
        return new ECKeyObject(store, d, null);
    }

    // from a catalog or external representation: the private value, else the encoded point
    public static ECKeyObject Import(KeyStore store, bool isprivate, byte[] rawdata)
    {
        if (rawdata == null) throw new KeyStoreFormatException("E2958-02: key data required.");
        try
        {
            return isprivate
                ? new ECKeyObject(store, new BigInteger(1, rawdata), null)
                : new ECKeyObject(store, null, Curve.Curve.DecodePoint(rawdata));
        }
        catch (ArgumentException e)
        {
            throw new KeyStoreFormatException("E2958-03: key data is no P-256 key.", e);
        }
    }

    public ECPoint Q { get; }

    public override bool HasPrivate => _d != null;

    public BigInteger D => _d ?? throw new KeyStorePrivateKeyException("E2958-04: private key required for key [" + this + "].");

    public override Key GetKey() => new Key { ID = KeyID, HasPrivate = HasPrivate, RawData = ExportPublic() };

    protected override byte[] ExportPublic() => Q.GetEncoded(true);

    protected override byte[] ExportPrivate() => BigIntegers.AsUnsignedByteArray(32, D);

    public override void Merge(KeyObject oseo)
    {
        // a private key learnt later completes a public-only instance
        if (_d == null && oseo is ECKeyObject other && other._d != null) _d = other._d;
    }

    public bool IsExportable { get; private set; }

    internal void AllowExport(bool exportable)
    {
        SetExportAllowed(exportable ? Interfaces.KeyStores.KeyExportPermission.Allowed : Interfaces.KeyStores.KeyExportPermission.NotAllowed);
        IsExportable = exportable;
    }
}
}
