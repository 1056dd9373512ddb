/*
 * Base for parsed and built SubjectPublicKeyInfo values. Load reads the algorithm identifier and
 * the key bit string, dispatches to an RSA or EC subclass, and records the algorithm OID.
 * CreateFromAlgorithm builds one from a live RSA key. ToNode asks the subclass for its algorithm
 * identifier and encoded key and wraps them in a SEQUENCE, which KeyID hashes.
 */
using System;
using System.Security.Cryptography;
using Common;
using Serialization.BER;
using Security.Converters;
using Security.Exceptions;
using Security.Methods;
using Security.Methods.Asymmetric;
using Security.X500;
namespace Security.X509
{
    public abstract class PublicKeyInfo
    {
        public abstract AsymmetricMethod Algorithm { get; }
        public abstract AsymmetricAlgorithm Key { get; }
        /// <summary>
        /// Hashes the outer bytes of a fresh ToNode() result on every read, so the value follows
        /// this class's re-encoding rather than the parsed input.
        /// </summary>
        public byte[] KeyID => ToNode().GetOuterBytes().ToSHA1();
        protected ObjectIdentifier AlgorithmClass { get; private set; }
        public static PublicKeyInfo Load(BERNode outernode)
        {
            BERNode x;
            BERNode y;
            PublicKeyInfo pki = null;
            x = outernode.Nodes[0];
            // Child 0 is the AlgorithmIdentifier SEQUENCE and child 1 the key BIT STRING; y is the
            // optional parameters element, null when absent.
            byte[] nodecontent = outernode.Nodes[1].GetBitString();
            ObjectIdentifier oid = x.Nodes[0].GetObjectIdentifier();
            y = 1 < x.Nodes.Count ? x.Nodes[1] : null;
            if (oid == ObjectIdentifiers.RSA)
            {
                pki = new RSAPublicKeyInfo(nodecontent);
            }
            else if (oid == ObjectIdentifiers.EC)
            {
                ObjectIdentifier curve = y.GetObjectIdentifier();
                if (curve != null)
                {
                    pki = new ECPublicKeyInfo(curve, nodecontent);
                }
                else
                {
                    throw new ArgumentException($"E4761-10: expected ECC curve parameter.");
                }
            }
            else
            {
                throw new SecurityUnsupportedException($"E2398-19: X509 unsupported algorithm, identifier {outernode.Nodes[0].ToPrettyString()}.");
            }
            // Set only here, so instances built through CreateFromAlgorithm or the constructor
            // leave AlgorithmClass unset.
            pki.AlgorithmClass = oid;
            return pki;
        }
        public static PublicKeyInfo CreateFromAlgorithm(AsymmetricAlgorithm asyalg)
        {
            PublicKeyInfo pki;
            var rsa = asyalg as RSA;
            if (rsa != null)
            {
                pki = new RSAPublicKeyInfo(rsa);
            }
            else
            {
                // Only RSA is accepted; EC keys can be loaded but not created from an algorithm
                // object.
                throw new NotSupportedException($"R4578-06: algorithm [{asyalg}] was not supported.");
            }
            return pki;
        }
        public PublicKeyInfo()
        {
        }
        public BERNode ToNode()
        {
            BERNode bn;
            BERNode x = EncodeAlgorithmID();
            BERNode y = EncodePublicKey();
            bn = BERNode.CreateSequence(x, y);
            return bn;
        }
        protected abstract BERNode EncodePublicKey();
        protected virtual BERNode EncodeAlgorithmID() => new AlgorithmConverter().ConvertToAlgorithmIdentifier(Algorithm);
    }
}
