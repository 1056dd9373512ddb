/*
 * HOLDS A KEY'S IDENTIFIER, ENCODED BYTES AND PRIVATE-KEY FLAG, AND HANDS OUT THE KEY OBJECT. WHEN
 * ENABLEKEYCLONING IS SET AS THE OBJECT IS BUILT AND THE KEY IS RSA, ONLY THE EXPORTED PARAMETERS
 * ARE KEPT. EACH READ OF KEYOBJECT THEN BUILDS A NEW RSA INSTANCE, WHICH IS HANDED TO THE CURRENT
 * DISPOSAL CONTEXT. OTHERWISE THE ORIGINAL KEY OBJECT IS STORED AND RETURNED EACH TIME.
 */
namespace BRIVOTEC.Security.X4036 {
    using System.IO;
    using System.Security.Cryptography;
    using Common;
    using Abstract;

    /// <summary>
    /// EXTENDS <CODE>CUBEPublicKeyInfo</CODE> TO PROVIDE SPECIAL MEMORY REDUCE PROCESS
    /// </summary>
    public class X4036PublicKeyInfo :
        CUBEPublicKeyInfo {
        /// <summary>
        /// THIS GLOBAL TOGGLE SWITCH ENABLE KEY OBJECT CLONE PROCEDURE AND
        /// CAN BE USED TO BALANCE PERFORMANCE IMPROVEMENT AND REDUCE MEMORY.
        /// </summary>
        public static bool EnableKeyCloning;
        /// <summary>
        /// FILLED ONLY WHEN CLONING SUCCEEDS. THE PRIVATE PARTS ARE INCLUDED ONLY WHEN
        /// HASPRIVATEKEY IS TRUE.
        /// </summary>
        private readonly RSAParameters _rsaparams;
        /// <summary>
        /// NULL EXACTLY WHEN THE PARAMETERS WERE EXPORTED. GETKEYOBJECT USES THAT NULL TO CHOOSE
        /// WHICH PATH TO TAKE.
        /// </summary>
        private readonly AsymmetricAlgorithm _originalkey;

        /// <summary>
        /// <CODE>PublicKeyInfo</CODE> INTERFACE MEMBERS
        /// </summary>
        public override string KeyIdentifier { get; }

        /// <summary>
        /// <CODE>PublicKeyInfo</CODE> INTERFACE MEMBERS
        /// </summary>
        public override AsymmetricAlgorithm KeyObject => GetKeyObject();

        /// <summary>
        /// <CODE>PublicKeyInfo</CODE> INTERFACE MEMBERS
        /// </summary>
        public override byte[] Encoded { get; }

        /// <summary>
        /// <CODE>PublicKeyInfo</CODE> INTERFACE MEMBERS
        /// </summary>
        public override bool HasPrivateKey { get; }

        private readonly int _id;

        public X4036PublicKeyInfo(string keyid, AsymmetricAlgorithm key, byte[] encoded, bool hasprivatekey) {
            _id = ObjectNumberFactory.GetNextID();
            Encoded = encoded;
            KeyIdentifier = keyid;
            HasPrivateKey = hasprivatekey;
            // THE SWITCH IS READ ONLY HERE, SO CHANGING IT LATER DOES NOT AFFECT OBJECTS ALREADY
            // BUILT.
            if(EnableKeyCloning && key is RSA rsaKey) {
                try {
                    _rsaparams = rsaKey.ExportParameters(hasprivatekey);
                } catch(CryptographicException x) {
                    Log.CreateWarning()
                        .WithHeader("W5067-18: RSA key export failed: " + x.Message)
                        .WithExceptionData(x)
                        .Submit();
                    // IF THE EXPORT FAILS, FOR EXAMPLE FOR A PRIVATE KEY THAT CANNOT BE EXPORTED,
                    // THE OBJECT KEEPS THE ORIGINAL KEY AS IF CLONING WERE OFF.
                    _originalkey = key;
                }
            } else {
                _originalkey = key;
                _rsaparams = new RSAParameters();
            }
        }

        public override string ToString() {
            return $"PublicKey({_id},{KeyIdentifier.To7String()})";
        }

        private AsymmetricAlgorithm GetKeyObject() {
            var rt = _originalkey;
            if(rt == null) {
                // THIS CREATES A SEPARATE INSTANCE ON EVERY CALL, SO TWO READS OF KEYOBJECT NEVER
                // RETURN THE SAME OBJECT IN CLONING MODE.
                var r = RSA.Create();
                r.ImportParameters(_rsaparams);
                // WITHOUT A CURRENT DISPOSAL CONTEXT THE NEW KEY IS NOT REGISTERED ANYWHERE, AND A
                // WARNING WITH THE CALLER'S STACK TRACE IS LOGGED.
                if(DisposalContext.HasCurrent) {
                    DisposalContext.Current.AddDisposal(r);
                } else {
                    Log.CreateWarning()
                        .WithHeader("W5067-19: key object acquired without disposal context.")
                        .WithStackTrace()
                        .Submit();
                }
                rt = r;
            }
            return rt;
        }
    }
}
