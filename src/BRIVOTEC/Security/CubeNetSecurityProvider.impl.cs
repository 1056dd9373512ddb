using Common;

namespace BRIVOTEC.Security
{
    public abstract partial class CubeNetSecurityProvider : ISecurityProvider
    {
        /// <summary>
        /// This function is a private implementation of the associated interface method.
        /// </summary>
        /// <remarks>
        /// Public and private interface methods are implemented as the same, however
        /// the <see cref="ISecurityProvider.SetDefaultKey(object)"/> interface method is 
        /// hidden from use and is only reachable through the interface.
        /// The reasons for this singularity is that this API is only used to define the default key
        /// instances.
        /// </remarks>
		void ISecurityProvider.SetDefaultKey(object argument)
        {
            CubeNetPublicKeyInfo defaultkey = null;

            // Once the automatic key has been created the default can no longer be replaced, so
            // this must be called before DefaultKey is first read.
            if (_automatickey.IsValueCreated)
                throw new System.InvalidOperationException("E5168-10: key already created.");

            // An RSA key or a certificate is converted first and then accepted on the next pass as
            // a CubeNetPublicKeyInfo.
            while (null == defaultkey)
            {
                if (argument is System.Security.Cryptography.RSA rsa)
                {
                    argument = LoadRsaKey(rsa);
                }
                else if (argument is System.Security.Cryptography.X509Certificates.X509Certificate2 cert)
                {
                    argument = LoadX509Certificate(cert);
                }
                else if (argument is CubeNetPublicKeyInfo cnpki)
                {
                    defaultkey = cnpki;
                }
                else 
                {
                    // Null clears an explicit default, so DefaultKey falls back to the automatic
                    // key.
                    if (argument == null)
                    {
                        _defaultkey = null;
                        return;
                    }    

                    throw new System.ArgumentException($"E5082-24: default key argument [{argument.GetType().Name}] was not supported.");
                }
            }

            if (defaultkey != null && !defaultkey.HasPrivateKey)
                throw new System.ApplicationException("E5168-11: private key unavailable.");

            Trace($"M5082-23: using key [{defaultkey}].");

            _defaultkey = defaultkey;
        }
        private bool ValidateSignature(Data.Subject subject, Data.Signature signature, Data.CertificateDisposition disposition, string contingent)
        {
            var tbs = Encode(subject.PublicKey, SecurityFormat.SubjectPublicKey);

            // Recompute the restricted encoding used to create the signature.
            var content = CubeNetSignatureFormatter.EncodeCertificateTBS(tbs, subject.NetworkName, signature.Disposition, signature.TimeCreated, contingent);
            // A missing signer key means the certificate is self-signed by the subject key.
            var pubkey = signature.PublicKey ?? subject.PublicKey;
            // The certificate may not claim more than the signature grants; a merged certificate
            // (SubjectEntry.GetCertificate) leaves its disposition at NONE.
            var verifies = disposition <= signature.Disposition && Verify(pubkey, content, signature.Verifier);

            if (!verifies)
            {
                Warning(true, "W4068-10: network-certificate signature invalid.");
                signature.Status = Data.CertificateValidationResult.InvalidSignature;
            }
            else
            {
                signature.Status = Data.CertificateValidationResult.Validated;
            }

            return verifies;
        }
        /// <returns>true when the private key is available; otherwise false.</returns>
        protected bool IsPrivateKeyAvailable(System.Security.Cryptography.X509Certificates.X509Certificate2 cert) => cert.HasPrivateKey;
        /// <summary>
        /// Tests whether the private key is available by signing a small random sample.
        /// </summary>
        /// <param name="key">The asymmetric key instance; see <see cref="System.Security.Cryptography.RSA"/>.</param>
        /// <returns>true when the private key is available; otherwise false.</returns>
        protected bool IsPrivateKeyAvailable(System.Security.Cryptography.AsymmetricAlgorithm key)
        {
            // Random data, so the probe does not sign the same fixed content each time.
            var data = new byte[16];
            System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(data);

            try
            {
                // Try to sign a small sample to check if a private key is available.
                if (key is System.Security.Cryptography.RSA _rsa)
                    _rsa.SignData(data, System.Security.Cryptography.HashAlgorithmName.SHA256, System.Security.Cryptography.RSASignaturePadding.Pkcs1);
                else if (key is System.Security.Cryptography.ECDsa _ecd)
                    _ecd.SignData(data, System.Security.Cryptography.HashAlgorithmName.SHA256);
                else
                    throw new System.NotSupportedException();

                return true;
            }
            catch (System.Exception) { return false; }
        }
        #region IsPrivateKeyExportable(object key)
        /// <summary>
        /// Tests whether the private key is exportable by exporting the RSA private parameters.
        /// </summary>
        /// <param name="key">The key implementation instance.</param>
        /// <returns>true when the private key is exportable; otherwise false.</returns>
        private bool IsPrivateKeyExportable(object key)
        {
            try
            {
                if (key is System.Security.Cryptography.RSA _rsa)
                {
                    var prvkeyparameters = _rsa.ExportParameters(true);
                }
                else
                    throw new System.NotSupportedException();

                return true;
            }
            catch (System.Exception) { return false; }
        }
        #endregion
        #region LoadFile(string argument)

        private System.Security.Cryptography.X509Certificates.X509Certificate2 LoadFile(string filename, SecurityLoadParameters parameters)
        {
            // EphemeralKeySet keeps any private key in memory only and writes nothing to the key
            // store.
            var xflags = System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.EphemeralKeySet;
            var certificates = new System.Security.Cryptography.X509Certificates.X509Certificate2Collection();
            certificates.Import(filename, parameters.Password, xflags);

            // Also rejects an empty file, although the message names only the case of several
            // certificates.
            if (1 != certificates.Count)
                throw new System.ArgumentException("E5121-18: container contains multiple certificates.");

            var cert = certificates[0];
            return cert;
        }
        #endregion
        #region LoadBinary(byte[])
        private object LoadBinary(byte[] binary)
        {
            try
            {
                var node = Serialization.BER.BERNode.Parse(binary);

                // Three top-level elements (TBS, algorithm, signature) are taken to be an X.509
                // certificate; any other shape is decoded as a public key.
                if (3 == node.Nodes.Count)
                {
                    return LoadX509Certificate(new System.Security.Cryptography.X509Certificates.X509Certificate2(binary));
                }
                else
                    return Common.X509.PublicKeySerializer.DecodePublicKey(binary);
            }
            catch (System.Exception failed)
            {
                // The BER parse for the warning runs again here, so when the input cannot be
                // parsed this throws a new exception that replaces the original one.
                Warning(true, $"W5082-22: public key decoding error:", failed, Common.HexDump.Convert(binary, 16), Serialization.BER.BERExtensions.ToPrettyString(Serialization.BER.BERNode.Parse(binary)));
                throw failed.PreserveStackTrace();
            }
        }
        #endregion
    }
}
