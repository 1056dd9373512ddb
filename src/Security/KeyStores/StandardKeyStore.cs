namespace Security.KeyStores
{
using System;
using System.Linq;
using Common;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Utilities;
using Security.Exceptions;
using Security.Interfaces.KeyStores;
using Security.Methods.Asymmetric;

// --------------------------------------
// implementation: the standard cryptography key-store [StandardKeyStore]
//     P-256 keys (ECKeyObject), key agreement secrets (SecretKeyObject), ECDSA with SHA-256 and
//     the implicit certificates of ECIC (SEC 4: e = SHA-256 of the certificate data, modulo n)
// --------------------------------------
public class StandardKeyStore : KeyStore, IKeyStore, IECIC, IDSASigner
{
    protected override KeyObject OImportKey(object what, byte[] rawdata)
    {
        return ECKeyObject.Import(this, what is GenericPrivateKey, rawdata);
    }

    // the store's key object of a key handle, of the kind wanted
    T Use<T>(Key key) where T : KeyObject
    {
        MethodContext.Current.TranslateKey(key, out T seo);
        return seo ?? throw new KeyStoreFormatException("E2958-05: key [" + key?.ID?.ToBase32() + "] is no " + typeof(T).Name + ".");
    }

    Key Temporary(KeyObject seo)
    {
        seo = MergeKeyObject(seo);
        if (seo.PersistState is KeyNotPersisted) seo.IsTemporary = true;
        return seo.GetKey();
    }

    // -----
    // IKeyStoreSecret
    public Key CreateEphemeral()
    {
        using (new MethodContext(this))
        {
            return Temporary(ECKeyObject.Generate(this));
        }
    }

    public Key CreateStatic(string label)
    {
        using (new MethodContext(this))
        {
            // the same label gives the same key on every run
            var seo = GetKeyObjectByLabel(label);
            if (seo == null)
            {
                seo = MergeKeyObject(ECKeyObject.Generate(this));
                seo.AddLabel(label);
                seo.IsPersisted = true;
            }
            return seo.GetKey();
        }
    }

    public Key CalculateSecret(Key self, Key peer)
    {
        using (new MethodContext(this))
        {
            var s = Use<ECKeyObject>(peer).Q.Multiply(Use<ECKeyObject>(self).D).Normalize();
            if (s.IsInfinity) throw new KeyStoreFormatException("E2958-06: key agreement failed.");
            return Temporary(new SecretKeyObject(this, BigIntegers.AsUnsignedByteArray(32, s.AffineXCoord.ToBigInteger())));
        }
    }

    public byte[] DeriveSessionKey(Key seph, byte[] tweak = null)
    {
        using (new MethodContext(this))
        {
            using (var hmac = new HMACSHA256(Use<SecretKeyObject>(seph).Secret))
            {
                return hmac.ComputeHash(tweak ?? new byte[0]);
            }
        }
    }

    // -----
    // IKeyStoreLoad
    public Key Open(byte[] keyid)
    {
        using (new MethodContext(this))
        {
            return GetKeyObjectByKeyIdentifier(keyid)?.GetKey();
        }
    }

    public Key OpenStatic(string label)
    {
        using (new MethodContext(this))
        {
            return GetKeyObjectByLabel(label)?.GetKey();
        }
    }

    public Key LoadKey(object argument)
    {
        switch (argument)
        {
            case Key key:
                return Import(key);
            case byte[] rawdata:
                using (new MethodContext(this))
                {
                    return MImportKey(new GenericPublicKey(), rawdata).GetKey();
                }
            default:
                throw new ArgumentException("E2958-07: key store cannot load key from [" + argument + "].");
        }
    }

    public Key Import(Key hkey)
    {
        using (new MethodContext(this))
        {
            return MImportKey(hkey).GetKey();
        }
    }

    public byte[] Export(Key key) => Export(key, null);

    public byte[] Export(Key key, object format)
    {
        using (new MethodContext(this))
        {
            var seo = Use<ECKeyObject>(key);
            if (format is UncompressedECPublicKey) return seo.Q.GetEncoded(false);
            if (!(format is GenericPrivateKey)) return seo.GetKey().RawData;
            if (!seo.IsExportable) throw new KeyStorePermissionException("E2958-09: private key export was not allowed.");
            return seo.GetRecord().PrivateKey;
        }
    }

    public void Delete(Key key)
    {
        using (new MethodContext(this))
        {
            MImportKey(key).Delete();
        }
    }

    public void Save(Key key, string label)
    {
        using (new MethodContext(this))
        {
            var seo = MImportKey(key);
            if (label != null) seo.AddLabel(label);
            seo.IsPersisted = true;
        }
    }

    public void SetExportable(Key key, bool exportable)
    {
        using (new MethodContext(this))
        {
            Use<ECKeyObject>(key).AllowExport(exportable);
        }
    }

    public bool IsExportable(Key key)
    {
        using (new MethodContext(this))
        {
            return Use<ECKeyObject>(key).IsExportable;
        }
    }

    public bool IsPersisted(Key key)
    {
        using (new MethodContext(this))
        {
            return MImportKey(key).IsPersisted;
        }
    }

    public bool HasLabel(Key key, string label)
    {
        using (new MethodContext(this))
        {
            return MImportKey(key).HasLabel(label);
        }
    }

    public void RemoveLabel(Key key, string label)
    {
        throw new NotSupportedException("E2958-08: key labels cannot be removed from key store [" + this + "].");
    }

    // -----
    // IKeyStoreAttributes
    public byte[] GetKeyAttribute(Key key, KeyAttribute attr)
    {
        using (new MethodContext(this))
        {
            return MImportKey(key).GetAttribute((int)attr);
        }
    }

    public void SetKeyAttribute(Key key, KeyAttribute attr, byte[] value)
    {
        using (new MethodContext(this))
        {
            MImportKey(key).SetAttribute((int)attr, value);
        }
    }

    // -----
    // IDSASigner: ECDSA over the SHA-256 of the message
    public void DSASign(byte[] m, Key key, out byte[] rout, out byte[] sout)
    {
        using (new MethodContext(this))
        {
            var signer = new ECDsaSigner(new HMacDsaKCalculator(new Sha256Digest()));
            signer.Init(true, new ECPrivateKeyParameters(Use<ECKeyObject>(key).D, ECKeyObject.Domain));
            var rs = signer.GenerateSignature(Hash(m));
            rout = BigIntegers.AsUnsignedByteArray(32, rs[0]);
            sout = BigIntegers.AsUnsignedByteArray(32, rs[1]);
        }
    }

    public bool DSAVerify(byte[] m, Key key, byte[] rin, byte[] sin)
    {
        using (new MethodContext(this))
        {
            var signer = new ECDsaSigner();
            signer.Init(false, new ECPublicKeyParameters(Use<ECKeyObject>(key).Q, ECKeyObject.Domain));
            return signer.VerifySignature(Hash(m), new BigInteger(1, rin), new BigInteger(1, sin));
        }
    }

    // -----
    // IECIC
    public Key LoadCertificate(Key issuer, byte[] gamma, byte[] data)
    {
        using (new MethodContext(this))
        {
            // Q = e·Γ + Q(issuer)
            var g = ECKeyObject.Import(this, false, gamma).Q;
            var q = g.Multiply(E(data)).Add(Use<ECKeyObject>(issuer).Q);
            return MergeKeyObject(new ECKeyObject(this, null, q)).GetKey();
        }
    }

    public void BeginCertificate(Key cckey, out Key gamma, out Key k)
    {
        using (new MethodContext(this))
        {
            // Γ = R + k·G, for the requester's key R
            var ko = MergeKeyObject(ECKeyObject.Generate(this));
            k = Temporary(ko);
            gamma = Temporary(new ECKeyObject(this, null, Use<ECKeyObject>(cckey).Q.Add(((ECKeyObject)ko).Q)));
        }
    }

    public byte[] IssueCertificate(byte[] data, Key k, Key cakey)
    {
        using (new MethodContext(this))
        {
            // s = e·k + d(issuer) mod n
            var s = E(data).Multiply(Use<ECKeyObject>(k).D).Add(Use<ECKeyObject>(cakey).D).Mod(ECKeyObject.Domain.N);
            return BigIntegers.AsUnsignedByteArray(32, s);
        }
    }

    public Key ReceiveCertificate(byte[] data, Key cckey, byte[] s)
    {
        using (new MethodContext(this))
        {
            // d = e·r + s mod n, for the private value r of the requester's key
            var d = E(data).Multiply(Use<ECKeyObject>(cckey).D).Add(new BigInteger(1, s)).Mod(ECKeyObject.Domain.N);
            return MergeKeyObject(new ECKeyObject(this, d, null)).GetKey();
        }
    }

    public byte[] AcceptCertificate(byte[] data, Key key)
    {
        DSASign(data, key, out var r, out var s);
        return r.Concat(s).ToArray();
    }

    public bool VerifySignature(byte[] data, Key key, byte[] signature)
    {
        if (signature == null || signature.Length != 64) return false;
        return DSAVerify(data, key, signature.Take(32).ToArray(), signature.Skip(32).ToArray());
    }

    // -----
    static byte[] Hash(byte[] m) => SHA256.Create().ComputeHash(m);

    static BigInteger E(byte[] data) => new BigInteger(1, Hash(data)).Mod(ECKeyObject.Domain.N);
}
}
