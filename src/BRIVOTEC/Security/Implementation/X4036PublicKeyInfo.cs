/*
 * Holds a loaded key together with its identifier, its encoding and an optional certificate. With
 * EnableKeyCloning set and an RSA key, the constructor exports the key parameters instead of
 * keeping the key object, and each read of KeyObject builds a fresh RSA instance from them. That
 * instance is registered with the current disposal context when there is one. Otherwise the given
 * key object is kept and returned as is.
 */
using Common;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Security.Data;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace BRIVOTEC.Security.Implementation
{
    /// <summary>
    /// Provides the X4036 cross platform public key implementation.
    /// </summary>
    public class X4036PublicKeyInfo :
        CubeNetPublicKeyInfo
    {
        /// <summary>
        /// Global property for telling the provider to make a copy
        /// of the RSA keys it loads.
        /// </summary>
        public static bool EnableKeyCloning;

        /// <summary>
        /// Exported RSA parameters, used only when _originalkey is null; they include the private
        /// part when hasprivatekey was true.
        /// </summary>
        private readonly RSAParameters _rsaparams;
        private readonly AsymmetricAlgorithm _originalkey;
        private readonly Lazy<X509Certificate2> _keycertificate;
        private readonly X509Certificate2 _givencert;
        private readonly int _id;

        public override X509Certificate2 KeyCertificate => _keycertificate.Value;
        public override string KeyIdentifier { get; }
        public override AsymmetricAlgorithm KeyObject => GetKeyObject();
        public override byte[] Encoded { get; }
        public override bool HasPrivateKey { get; }
        public override CubeNetKeyFormat Format { get; }

        public X4036PublicKeyInfo(
            string keyid,
            AsymmetricAlgorithm key,
            byte[] encoded,
            bool hasprivatekey,
            CubeNetKeyFormat format = CubeNetKeyFormat.SubjectPublicKey,
            X509Certificate2 cert = null)
        {
            _id = ObjectNumberFactory.GetNextID();
            _givencert = cert;
            _keycertificate = new Lazy<X509Certificate2>(ValidateKeyCertificate);
            Encoded = encoded;
            KeyIdentifier = keyid;
            HasPrivateKey = hasprivatekey;
            Format = format;

            if (EnableKeyCloning &&
                key is RSA rsa)
            {
                try
                {
                    // On success _originalkey stays null, so GetKeyObject rebuilds the key from
                    // these parameters.
                    _rsaparams = rsa.ExportParameters(hasprivatekey);
                }
                catch (CryptographicException ex)
                {
                    Log.CreateWarning()
                        .WithHeader($"W5067-18: RSA key export failed: {ex.Message}")
                        .WithExceptionData(ex)
                        .Submit();
                    // If export fails, the original key object is kept and returned by KeyObject
                    // instead.
                    _originalkey = key;
                }
            }
            else
            {
                _originalkey = key;
                _rsaparams = new RSAParameters();
            }
        }

        public override string ToString() => $"PublicKey({_id},{KeyIdentifier.To7String()},{Format.ToString().Substring(0, 1)})";

        private X509Certificate2 ValidateKeyCertificate()
        {
            // A certificate passed to the constructor is returned as is. Otherwise one is parsed
            // from the encoding, but only for the certificate format; any other format yields
            // null.
            return _givencert ??
                (CubeNetKeyFormat.X509EncodedCertificate == Format
                    ? new X509Certificate2(Encoded)
                    : default);
        }

        private AsymmetricAlgorithm GetKeyObject()
        {
            var result = _originalkey;
            if (null == result)
            {
                // Each call creates a new RSA object. Without a disposal context nothing here
                // disposes it, and only a warning with a stack trace is logged.
                var rsa = RSA.Create();
                rsa.ImportParameters(_rsaparams);
                if (!DisposalContext.HasCurrent)
                {
                    Log.CreateWarning()
                        .WithHeader("W5067-19: key object acquired without disposal context.")
                        .WithStackTrace()
                        .Submit();
                }
                else
                {
                    DisposalContext.Current.AddDisposal(rsa);
                }
                result = rsa;
            }
            return result;
        }
    }
}
