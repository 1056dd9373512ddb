/*
 * Wraps an elliptic-curve public key from a SubjectPublicKeyInfo. The constructor resolves the
 * curve from its OID, then splits the point bytes into X and Y to build an ECDsa. Encoding
 * reverses this, giving an algorithm identifier that carries the curve OID and a bit string
 * holding the point.
 */
using Common;
using Serialization.BER;
using Security.Converters;
using Security.Methods;
using Security.Methods.Asymmetric;
using System.Security.Cryptography;
namespace Security.X509
{
    internal class ECPublicKeyInfo : PublicKeyInfo
    {
        ECDsa _dsa;
        ECCurve _curve;
        /// <summary>
        /// A new ECDSAPublicKey object is created on every read.
        /// </summary>
        public override AsymmetricMethod Algorithm => new ECDSAPublicKey();
        public override AsymmetricAlgorithm Key => _dsa;
        public ECPublicKeyInfo(ObjectIdentifier algpar, byte[] argument)
        {
            _curve = SelectCurve(algpar);
            Decode(argument);
        }
        private ECCurve SelectCurve(ObjectIdentifier algpar)
        {
            return ECCurve.CreateFromOid(Oid.FromOidValue(algpar.ToString(), OidGroup.All));
        }
        protected override BERNode EncodeAlgorithmID()
        {
            BERNode a;
            BERNode oa = BERNode.CreateObjectIdentifier(AlgorithmConverter.GetAlgorithmIdentifier(Algorithm));
            BERNode ob = BERNode.CreateObjectIdentifier(_curve.Oid.Value);
            a = BERNode.CreateSequence(oa, ob);
            return a;
        }
        protected override BERNode EncodePublicKey()
        {
            return BERNode.CreateBitString(Encode());
        }
        private byte[] Encode()
        {
            byte[] a;
            ECParameters p = _dsa.ExportParameters(false);
            a = new byte[1 + p.Q.X.Length + p.Q.Y.Length];
            // 0x04 marks the uncompressed point layout that Decode expects.
            a[0] = 0x04;
            System.Array.Copy(p.Q.X, 0, a, 1, p.Q.X.Length);
            System.Array.Copy(p.Q.Y, 0, a, 1 + p.Q.X.Length, p.Q.Y.Length);
            return a;
        }
        private void Decode(byte[] argument)
        {
            ECParameters p;
            // Expects 0x04 followed by X and Y of equal length: for a 65-byte P-256 point, len =
            // (65-1)/2 = 32, so X is bytes 1-32 and Y is bytes 33-64.
            int len = (argument.Length - 1) / 2;
            p = new ECParameters();
            p.Curve = _curve;
            p.Q = new ECPoint();
            p.Q.X = argument.Extract(1, len);
            p.Q.Y = argument.Extract(1 + len, len);
            _dsa = ECDsa.Create(p);
        }
    }
}
