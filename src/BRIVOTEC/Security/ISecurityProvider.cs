namespace BRIVOTEC.Security
{
    /// <summary>
    /// Provides the cube-net keys, certificates and encodings of a network node.
    /// </summary>
    public interface ISecurityProvider
    {
        /// <summary>
        /// Gets the folder holding the key containers.
        /// </summary>
        string SecurityDirectory { get; }
        /// <summary>
        /// Gets the key used when none is given.
        /// </summary>
        CubeNetPublicKeyInfo DefaultKey { get; }
        /// <summary>
        /// Gets or sets the PFX file the default key is loaded from, when given.
        /// </summary>
        string DefaultPfxFileName { get; set; }
        /// <summary>
        /// Replaces the default key, before it is first read.
        /// </summary>
        void SetDefaultKey(object argument);
        /// <summary>
        /// Opens or creates the named key container.
        /// </summary>
        CubeNetPublicKeyInfo CreatePublicKey(string containername, Data.CubeCredentialParameters cp = null);
        /// <summary>
        /// Creates a network certificate for the subject signed by the signer key.
        /// </summary>
        Data.CubeNetCertificate CreateCertificate(object signerkey, Data.Subject subject, Data.CertificateDisposition disposition, string contingent);
        /// <summary>
        /// Creates a subject network-identity with the provided public-key.
        /// </summary>
        Data.Subject CreateSubject(string name, object publickey);
        /// <summary>
        /// Loads a key from a key, certificate, encoding or file name.
        /// </summary>
        CubeNetPublicKeyInfo Load(object argument, SecurityLoadParameters parameters = null);
        /// <summary>
        /// Loads a public key from the argument.
        /// </summary>
        CubeNetPublicKeyInfo LoadPublicKey(object argument);
        /// <summary>
        /// Loads a certificate with its keys resolved.
        /// </summary>
        Data.CubeNetCertificate LoadCertificate(object argument);
        /// <summary>
        /// Encodes an object in the given format.
        /// </summary>
        byte[] Encode(object argument, SecurityFormat format);
        /// <summary>
        /// Decrypts the content with the key.
        /// </summary>
        byte[] Decrypt(object key, byte[] content, SecurityEncryptParameters parameters = null);
        /// <summary>
        /// Encrypts the content with the key.
        /// </summary>
        byte[] Encrypt(object key, byte[] content, SecurityEncryptParameters parameters = null);
        /// <summary>
        /// Validates the signatures of the certificate.
        /// </summary>
        Data.CertificateValidationResult ValidateCertificate(Data.CubeNetCertificate certificate);
    }
}
