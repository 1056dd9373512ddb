using System.Linq;
using Common;

namespace BRIVOTEC.Security
{
    /// <summary>
    /// A common cube-net security provider base.
    /// </summary>
    public abstract partial class CubeNetSecurityProvider : ISecurityProvider, System.IServiceProvider, System.IDisposable
    {
        protected abstract CubeNetPublicKeyInfo LoadRsaKey(System.Security.Cryptography.RSA rsa);
        protected abstract CubeNetPublicKeyInfo LoadECKey(System.Security.Cryptography.ECDsa ec);
        protected abstract CubeNetPublicKeyInfo LoadX509Certificate(System.Security.Cryptography.X509Certificates.X509Certificate2 cert);

        private readonly System.Lazy<CubeNetPublicKeyInfo> _automatickey;
        private readonly System.Lazy<string> _securitydirectory;
        /// <summary>
        /// Initializes a new instance of the CubeNetSecurityProvider class.
        /// </summary>
        public CubeNetSecurityProvider()
        {
            // Both values are created lazily, so the default key and the security folder are only
            // resolved on first use; DefaultSecurityDirectory and DefaultPfxFileName must be
            // assigned before then to take effect.
            _automatickey = new System.Lazy<CubeNetPublicKeyInfo>(ValidateAutomaticDefaultKey);

            // The folder is resolved once per instance; a later change to the static
            // DefaultSecurityDirectory does not affect an instance that has already read
            // SecurityDirectory.
            _securitydirectory = new System.Lazy<string>(ValidateSecurityDirectory);
        }
        /// <summary>
        /// Gets the security folder; the developer may assign a value with 
        /// <see cref="DefaultSecurityDirectory"/>.
        /// </summary>
        /// <remarks>
        /// See also <see cref="ValidateSecurityDirectory"/>.
        /// </remarks>
        public string SecurityDirectory { get => _securitydirectory.Value; }
        /// <summary>
        /// Gets the default key if one has been assigned, otherwise an
        /// automatically generated key from the default pfx, or automatically
        /// generated key in the securitydirectory.
        /// </summary>
        public CubeNetPublicKeyInfo DefaultKey { get => _defaultkey ?? _automatickey.Value; }
        #region _defaultkey
        /// <summary>
        /// Set only through ISecurityProvider.SetDefaultKey; when null, DefaultKey falls back to
        /// the lazily generated automatic key.
        /// </summary>
        CubeNetPublicKeyInfo _defaultkey = null;
        #endregion
        /// <summary>
        /// Gets the name of the pfx file, that when present, any CubeNetDefaultKey 
        /// certificate will be loaded from, otherwise the DefaultKey is created by
        /// generating the cubenetdefaultkey credential.
        /// </summary>
        /// <remarks>
        /// The Default file is loaded from the security folder as returned by the 
        /// <see cref="SecurityDirectory"/> field property.
        /// </remarks>
        public string DefaultPfxFileName { get; set; } = null;
        /// <summary>
        /// Gets or sets a directory to use for certificates.  When this value is 
        /// null, the class will generate a value in ValidateSecurityDirectory.
        /// </summary>
        /// <remarks>
        /// The directory name should be set prior to the first usage.
        /// </remarks>
        public static string DefaultSecurityDirectory { get; set; } = null;
        //
        // Logging and testing support.
        //
        #region Verbose
        /// <summary>
        /// Returns true when the log system has verbose tracing enabled.
        /// </summary>
        protected bool Verbose { get => Common.ClassTrace.IsTraceEnabled(typeof(CubeNetSecurityProvider)); }
        #endregion
        #region Trace
        /// <summary>
        /// Conditional trace onto <see cref="Common.Log.Global"/> queue.
        /// </summary>
        /// <param name="message">The string.Format message pattern.</param>
        /// <param name="data">The string.Format message pattern arguments.</param>
        /// <remarks>
        /// Tracing is always disabled when the DEBUG symbol is not defined.
        /// </remarks>
        [System.Diagnostics.Conditional("DEBUG")]
        protected void Trace(string message, params object[] data) => Trace(Verbose, Common.LogSeverity.Trace, message, data);
        /// <summary>
        /// Conditional trace onto <see cref="Common.Log.Global"/> queue.
        /// </summary>
        /// <param name="condition">Submits log message when true.</param>
        /// <param name="severity">Log message severity.</param>
        /// <param name="message">The string.Format message pattern.</param>
        /// <param name="data">The string.Format message pattern arguments.</param>
        protected void Trace(bool condition, Common.LogSeverity severity, string message, params object[] data)
        {
            // The check happens before any log object is built, so a disabled trace costs no
            // formatting or allocation.
            if (condition)
            {
                Common.Log.Create(severity).WithHeader("[{0,-30}] {1}", GetType().Name, message).WithData(data).Submit();
            }
        }
        #endregion
        #region Warning
        /// <summary>
        /// Conditional warning onto <see cref="Common.Log.Global"/> queue.
        /// </summary>
        /// <param name="condition">Submits log message when true.</param>
        /// <param name="message">The string.Format message pattern.</param>
        /// <param name="data">The string.Format message pattern arguments.</param>
        protected void Warning(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                Common.Log.Create(Common.LogSeverity.Warning).WithHeader("[{0,-30}] {1}", GetType().Name, message).WithData(data).Submit();
            }
        }
        #endregion

        #region Logistics
        /// <summary>
        /// Throws only when the expression is false; the default note is used when no message is
        /// given.
        /// </summary>
        private void DecodeCheck(bool expression, string note = null)
        {
            if (!expression)
                throw new System.ArgumentException(note ?? "E4056-02: BER encoding not accepted.");
        }
        protected void CheckArgument(bool condition, string message = null)
        {
            if (!condition)
                throw new System.ArgumentException(message ?? "E5195-05: bad argument.");
        }
        #endregion

        protected virtual void Dispose(bool disposed) { }
        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        #endregion
        #region IServiceProvider implementation

        /// <summary>
        /// Not supported.
        /// </summary>
        /// <param name="serviceType">Ignored.</param>
        public virtual object GetService(System.Type serviceType) { throw new System.NotSupportedException(); }
        #endregion

        /// <summary>
        /// Returns the fullpath <see cref="string"/> to the security folder depending on the 
        /// host environment.
        /// </summary>
        /// <returns>The fullname of the security folder.</returns>
        /// <remarks>
        /// When <see cref="DefaultSecurityDirectory"/> is assigned, that folder is used as is.<br/>
        /// Otherwise the security directory is created within the user local-application-data
        /// folder which is depedent on the host environment.<br/>
        /// Each windows user name has a unique "%LocalAppPath% folder:<br/>
        /// { <i>%LocalAppPath%</i>\QUASADEX\Security\PFX } where %LocalAppPath% is obtained from 
        /// <code>System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData)</code>.<br/>
        /// In BRIVOTEC.Security.Test users execute under the mocked local application
        /// path and therefore has no impact on production security files.
        /// </remarks>
        protected virtual string ValidateSecurityDirectory()
        {
            // An assigned DefaultSecurityDirectory is used as is, without appending the
            // QUASADEX\Security\PFX subpath.
            string folder = DefaultSecurityDirectory;

            if (folder == null)
            {
                folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                folder = System.IO.Path.Combine(folder, "QUASADEX", "Security", "PFX");
            }

            // CreateDirectory also creates missing parent folders, so a fresh profile needs no
            // setup.
            if (!System.IO.Directory.Exists(folder))
            {
                System.IO.Directory.CreateDirectory(folder);
            }

            Trace($"M5121-05: using directory {folder.Quote()}.");

            return folder;
        }
        /// <summary>
        /// Depending on the value of <see cref="DefaultPfxFileName"/> returns the
        /// pfx file key or cubenetdefaultkey as the DefaultKey.
        /// </summary>
        /// <remarks>
        /// The default key is only generated from the automatic validation when
        /// the default key is not explicit assigned in <see cref="ISecurityProvider.SetDefaultKey(object)"/>.
        /// </remarks>
        protected virtual CubeNetPublicKeyInfo ValidateAutomaticDefaultKey()
        {
            CubeNetPublicKeyInfo defaultkey;

            // An explicit pfx file must load; unlike the container path below, a failure here
            // throws instead of regenerating a credential.
            if (null != DefaultPfxFileName)
            {
                // CredentialTryLoad returns null on any read or import failure, so a corrupt pfx
                // ends in the E5168-14 exception.
                var pfxfilecert = CredentialTryLoad(System.IO.Path.Combine(SecurityDirectory, DefaultPfxFileName));

                if (pfxfilecert != null)
                {
                    defaultkey = LoadX509Certificate(pfxfilecert);
                    
                }
                else
                    throw new System.ApplicationException($"E5168-14: unable to load private-key from {DefaultPfxFileName.Quote()}.");
            }
            else
                defaultkey = OpenKey("cubenetdefaultkey");

            // Both branches must produce a key that can actually sign, because the default key is
            // used as a signer.
            if (!IsPrivateKeyAvailable(defaultkey.KeyObject))
                throw new System.ApplicationException("E5168-11: private key unavailable.");

            return defaultkey;
        }

        protected virtual CubeNetPublicKeyInfo OpenKey(string containername, Data.CubeCredentialParameters cp = null)
        {
            System.Security.Cryptography.X509Certificates.X509Certificate2 selfcert = null;
            // The caller's parameter object is modified below (UserName is filled in), so a shared
            // instance keeps the derived name afterwards.
            cp = cp ?? new Data.CubeCredentialParameters();

            // The container name becomes a file path inside the security folder, so it must be a
            // plain valid file name.
            if (!Common.NameValidation.ValidateFileName(containername))
                throw new System.ArgumentException($"E5231-09: malformed key container name.");

            // Example: container "alice.pfx" with no UserName yields subject "CN=alice".
            cp.UserName = cp.UserName ?? System.IO.Path.GetFileNameWithoutExtension(containername);

            var subject = $"CN={cp.UserName}";
            subject += (cp.OrganizationUnit == null ? string.Empty : $",OU={cp.OrganizationUnit}");

            var container = System.IO.Path.Combine(this.SecurityDirectory, containername);

            // First tries an existing file; a missing or unreadable file falls through to
            // generating a new credential, which overwrites it.
            selfcert = CredentialTryLoad(container);

            if (selfcert == null)
            {
                GenerateCredential(container, subject);

                // Reloading from disk confirms that the file just written can be read back with
                // its private key.
                selfcert = CredentialTryLoad(container);

                if (selfcert == null)
                    throw new System.ApplicationException($"E5121-17: container {container.Quote()} failed to generate credential.");
            }
            
            var usedkey = LoadX509Certificate(selfcert);
            Trace($"M5121-10: using credential {selfcert.Subject.Quote()} key [{usedkey}].");
            
            return usedkey;
        }
        /// <summary>
        /// Creates a default key from parameters.
        /// </summary>
        /// <param name="containername"></param>
        /// <param name="cp"></param>
        /// <returns></returns>
        public virtual CubeNetPublicKeyInfo CreatePublicKey(string containername, Data.CubeCredentialParameters cp = null)
        {
            var pubkey = LoadPublicKey(OpenKey(containername, cp));

            // The encoded key is parsed as BER only for the trace output; in builds without DEBUG
            // the whole call is removed.
            Trace($"M4068-03: private key {pubkey.KeyIdentifier} generated:", Serialization.BER.BERExtensions.ToPrettyString(Serialization.BER.BERNode.Parse(pubkey.Encoded)));
            return pubkey;
        }
        /// <summary>
        /// Creates a network certificate for the subject signed by the signer key.
        /// </summary>
        /// <param name="signerkey"></param>
        /// <param name="subject"></param>
        /// <param name="disposition"></param>
        /// <param name="contingent"></param>
        /// <returns>New certificate instance.</returns>
        public virtual Data.CubeNetCertificate CreateCertificate(object signerkey, Data.Subject subject, Data.CertificateDisposition disposition, string contingent)
        {
            // Checks the arguments before encoding, so a null subject fails with a clear message
            // instead of inside Encode.
            CheckArgument(signerkey != null, "E4073-05: certificate signer key required.");
            CheckArgument(subject != null, "E4073-06: certificate subject required.");

            var encsub = Encode(subject, SecurityFormat.SubjectPublicKey);
            // The same timestamp is both signed in the TBS and stored as TimeCreated;
            // ValidateSignature rebuilds the TBS from TimeCreated, so the two must match.
            var utcnow = TimestampFactory.GetNextTimestamp();

            var tbs = CubeNetSignatureFormatter.EncodeCertificateTBS(encsub, subject.NetworkName, disposition, utcnow, contingent);

            var signer = LoadPublicKey(signerkey);

            // The pattern match also rejects a null signer.
            CheckArgument(signer is { HasPrivateKey: true }, $"E5121-19: signer [{signer}] private-key required.");
            // Generate a signature on the network-certificate content.
            var signature = new Data.Signature();
            {
                // The TBS contains the disposition and timestamp, so changing either after signing
                // makes the signature fail verification.
                signature.Verifier = Sign(signer, tbs);
                signature.TimeCreated = utcnow;
                signature.Disposition = disposition;

                // Include the signer's public key when it is not the subject key.
                if (signer.KeyIdentifier != subject.PublicKey.KeyIdentifier)
                    signature.PublicKey = signer;
            };

            var rawval = new Data.CubeNetCertificate();
            {
                rawval.ContingentRestriction = contingent;
                
                rawval.Signatures = new Data.Signature[] { signature };

                rawval.Subject = subject;

                // With the single signature this equals the requested disposition; Max keeps the
                // rule that the certificate takes the highest signature disposition.
                rawval.Disposition = rawval.Signatures.Max(e => e.Disposition);
            };
            return rawval;
        }
        #region IAuthenticationContext

        public virtual Abstract.IAuthenticationContext CreateAuthenticationContext(bool client)
        {
            throw new System.NotSupportedException();
        }
        #endregion
        #region ProtectedStream

        public virtual Abstract.ProtectedStream CreateProtectedStream(Abstract.IAuthenticationContext ac, bool inbound)
        {
            throw new System.NotSupportedException();
        }
        #endregion

        /// <summary>
        /// Creates a subject network-identity with the provided public-key.
        /// </summary>
        /// <param name="publickey"></param>
        /// <returns>New instance.</returns>
        /// <remarks>
        /// Use <see cref="Load(object, SecurityLoadParameters)"/> to load an authenticated subject key
        /// with a signed certificate.<br/>
        /// </remarks>
        public virtual Data.Subject CreateSubject(string name, object publickey)
        {
            return new Data.Subject(name, LoadPublicKey(publickey));
        }
        /// <summary>
        /// Loads a public key from the argument.
        /// </summary>
        /// <param name="argument">
        /// Supported alternatives include:<br/>
        /// - CubeNetPublicKeyInfo (returned as is)<br/>
        /// - X509Certificate2  (loads the public key from the certificate)<br/>
        /// - byte[]            (decodes from binary either an X509 certificate or a public key)<br/>
        /// - string            (certificate container file name)<br/>
        /// - AsymmetricAlgorithm (loads the key instance)
        /// </param>
        /// <param name="parameters">Optional load parameters.</param>
        /// <returns>New instance.</returns>
        public virtual CubeNetPublicKeyInfo Load(object argument, SecurityLoadParameters parameters = null)
        {
            CubeNetPublicKeyInfo fromkey = null;
            parameters = parameters ?? new SecurityLoadParameters();

            // Strings and byte arrays are turned into intermediate objects and passed through the
            // loop again until a key is produced.
            while (null == fromkey)
            {
                if (argument == null)
                    throw new System.ArgumentNullException(nameof(argument));

                if (argument is CubeNetPublicKeyInfo cnpki)
                {
                    fromkey = cnpki;
                }
                else if (argument is string filename)
                {
                    // A file yields an X509Certificate2, which is handled on the next pass.
                    argument = LoadFile(filename, parameters);
                }
                else if (argument is byte[] binary)
                {
                    // A binary yields either a loaded key or a decoded public key, which is
                    // resolved on the next pass.
                    argument = LoadBinary(binary);
                }
                else if (argument is System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
                {
                    fromkey = LoadPublicKey(certificate);
                }
                // For this provider Asymmetric only.
                else if (argument is System.Security.Cryptography.AsymmetricAlgorithm key)
                {
                    fromkey = LoadPublicKey(key);
                }
                else 
                {
                    if (argument != null)
                        throw new System.NotSupportedException($"E4048-02: argument [{argument.GetType().Name}] was not accepted.");

                    throw new System.ArgumentException("E4074-04: argument required.");
                }
            }

            return fromkey;
        }
        /// <summary>
        /// Loads the public key information from a key or certificate argument.
        /// </summary>
        /// <param name="argument">
        /// Supported alternatives include:<br/>
        /// - RSA or ECDsa       (loads the key instance)<br/>
        /// - RawPublicKeyInfo   (decodes the encoded public key)<br/>
        /// - CubeNetPublicKeyInfo (returned as is)<br/>
        /// - X509Certificate2Collection (loads the first certificate)<br/>
        /// - X509Certificate2   (loads the public key from the certificate)
        /// </param>
        /// <returns>The loaded instance.</returns>
        public virtual CubeNetPublicKeyInfo LoadPublicKey(object argument)
        {
            var original = argument;

            CubeNetPublicKeyInfo loaded = null;

            // RawPublicKeyInfo and certificate collections are unwrapped and looped again; an
            // empty collection falls through to the exception branch.
            do
            {
                if (argument is System.Security.Cryptography.RSA rsa)
                {
                    loaded = LoadRsaKey(rsa);
                }
                else if (argument is System.Security.Cryptography.ECDsa ec)
                {
                    loaded = LoadECKey(ec);
                }
                else if (argument is Data.RawPublicKeyInfo raw)
                {
                    // Load on the encoded bytes returns a CubeNetPublicKeyInfo, which ends the
                    // loop on the next pass.
                    argument = Load(raw.Encoded, null);
                }
                else if (argument is CubeNetPublicKeyInfo cnpki)
                {
                    loaded = cnpki;
                }
                else if (argument is System.Security.Cryptography.X509Certificates.X509Certificate2Collection trusted && 0 < trusted.Count)
                {
                    argument = trusted[0];
                }
                else if (argument is System.Security.Cryptography.X509Certificates.X509Certificate2 cert)
                {
                    loaded = LoadX509Certificate(cert);
                }
                else
                {
                    if (argument != null)
                        throw new System.NotSupportedException($"E4058-22: public key argument type [{argument.GetType().FullName}] was not accepted.");

                    throw new System.ArgumentException("E4074-02: public key argument required.");
                }
            }
            while (null == loaded);


            // Traces only when a conversion took place; a CubeNetPublicKeyInfo passed in is
            // returned unchanged without a trace.
            if (!ReferenceEquals(original, loaded))
                Trace($"M5059-10: loaded public key from {original?.GetType()?.Name.SQLIDQuote()} -> ({loaded.HasPrivateKey}, {loaded.KeyIdentifier}) -> [{loaded}]", Common.Log.GetStackTrace());

            return loaded;
        }
        /// <summary>
        /// Loads the certificate instance.  The subject and signature public-key
        /// instances are set with their loaded versions.
        /// </summary>
        /// <param name="argument">The <see cref="Data.CubeNetCertificate"/> to load.</param>
        /// <returns>The loaded <see cref="Data.CubeNetCertificate"/>.</returns>
        public virtual Data.CubeNetCertificate LoadCertificate(object argument)
        {
            Data.CubeNetCertificate validate = null;

            if (argument is Data.CubeNetCertificate _mutabletrust)
            {
                try
                {
                    // The certificate's key members are replaced in place, so the caller's
                    // instance is changed as well.
                    validate = ConvertCertificateRawItems(_mutabletrust);
                }
                catch (System.Exception failed)
                {
                    throw new BRIVOTEC.Exceptions.NetworkCertificateException($"E5195-06: certificate validation failed.", failed);
                }
            }
            else
            {
                if (argument != null)
                    throw new System.NotSupportedException($"E4060-01: certificate argument [{argument}] was not supported.");

                throw new System.ArgumentNullException(nameof(argument));
            }

            return validate;
        }
        /// <summary>
        /// Encodes an object using default settings.
        /// </summary>
        /// <param name="argument"></param>
        /// <param name="format"></param>
        /// <returns>Encoded content.</returns>
        public virtual byte[] Encode(object argument, SecurityFormat format)
        {
            // Each pass unwraps one level, for example Subject to CubeNetPublicKeyInfo to key
            // object to encoded bytes; the loop ends only by returning bytes or throwing.
            using var dispose = new Common.DisposalContext(true);

            var original = argument;

            while (true)
            {
                if (argument is byte[])
                {
                    return (byte[])argument;
                }
                else if (argument is Data.Subject subject)
                {
                    argument = subject.PublicKey;
                }
                else if (argument is CubeNetPublicKeyInfo cnpki)
                {
                    argument = cnpki.KeyObject;
                }
                else if (argument is Data.RawPublicKeyInfo raw)
                {
                    argument = raw.Encoded;
                }
                else if (argument is System.Security.Cryptography.X509Certificates.X509CertificateCollection)
                {
                    var x509cert = (System.Security.Cryptography.X509Certificates.X509CertificateCollection)argument;

                    // Only a single certificate is accepted, because the encoding of several would
                    // be ambiguous.
                    if (1 != x509cert.Count)
                        throw new System.ArgumentException("E4048-05: certificate collection must contain a single certificate.");

                    argument = x509cert[0];
                }
                else if (argument is System.Security.Cryptography.X509Certificates.X509Certificate2 x509cert2)
                {
                    switch (format)
                    {
                        case SecurityFormat.SubjectPublicKey:
                            argument = Common.X509.CommonX509Methods.GetSubjectPublicKeyInfo(x509cert2);
                            break;
                        case SecurityFormat.Certificate:
                            argument = x509cert2.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Cert);
                            break;
                        default:
                            throw new System.ArgumentException($"E4048-07: argument [{argument}] format {format} was not supported.");
                    }
                }
                else if (argument is System.Security.Cryptography.AsymmetricAlgorithm asymalg)
                {
                    argument = Common.X509.PublicKeySerializer.EncodePublicKey(asymalg);
                }
                else
                {
                    if (argument != null)
                        throw new System.NotSupportedException($"E4048-72: argument [{argument}] cannot be encoded.");

                    throw new System.ArgumentException($"E4049-06: argument required [{original?.GetType()?.Name}].");
                }
            }
        }
        /// <summary>
        /// Decrypts the content with the specified key using the key's algorithm driver.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="parameters"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public virtual byte[] Decrypt(object key, byte[] content, SecurityEncryptParameters parameters = null)
        {
            // The parameters argument is not passed to the driver; the algorithm comes only from
            // the key type.
            using var errors = new Common.DisposalContext(true);

            var keyobject = ConvertToKeyObject(key);

            var decrypted = SelectDriver(keyobject)
                .Decrypt(keyobject, content);

            return decrypted;
        }
        /// <summary>
        /// Encrypts the content with the specified key using the key's algorithm driver.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="parameters"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public virtual byte[] Encrypt(object key, byte[] content, SecurityEncryptParameters parameters = null)
        {
            using var errors = new Common.DisposalContext(true);

            var keyobject = ConvertToKeyObject(key);

            var encrypted = SelectDriver(keyobject)
                .Encrypt(keyobject, content);

            return encrypted;
        }
        /// <summary>
        /// Signs the content using the specified key.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public virtual byte[] Sign(object key, byte[] content)
        {
            // A new driver is chosen for each call from the runtime key type, RSA or ECDsa.
            using var errors = new Common.DisposalContext(false);

            var keyobject = ConvertToKeyObject(key);

            var verifier = SelectDriver(keyobject)
                .Sign(keyobject, content);

            return verifier;
        }
        /// <summary>
        /// Verifies the content against the signature by the specified key.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="content"></param>
        /// <param name="signature"></param>
        /// <returns></returns>
        public virtual bool Verify(object key, byte[] content, byte[] signature)
        {
            using var errors = new Common.DisposalContext(false);

            var keyobject = ConvertToKeyObject(key);

            var verified = SelectDriver(keyobject)
                .Verify(keyobject, content, signature);

            return verified;
        }
        /// <summary>
        /// Validates the certificate instance.
        /// <paramref name="certificate"></paramref>
        /// </summary>
        /// <param name="certificate"><see cref="Data.CubeNetCertificate"/> that has been
        /// verified to be valid if this method returns success.</param>
        /// <returns><see cref="Data.CertificateValidationResult"/> that describes the 
        /// result of the certificate validation.</returns>
        public virtual Data.CertificateValidationResult ValidateCertificate(Data.CubeNetCertificate certificate)
        {
            // Throws ArgumentException when the subject, the key or the signatures are missing, so
            // the SubjectMissing and NoSignatures results below are reached only with instances
            // that pass those checks.
            certificate = ConvertCertificateRawItems(certificate);
            var signatories = certificate.Signatures ?? Enumerable.Empty<Data.Signature>();

            if (certificate.Subject is Data.Subject subject)
            {
                if (subject.PublicKey == null)
                    return Data.CertificateValidationResult.PublicKeyMissing;

                else if (subject.NetworkName == null)
                    return Data.CertificateValidationResult.NetworkNameMissing;

                else if (!signatories.Any())
                    return Data.CertificateValidationResult.NoSignatures;

                // Validate all unvalidated signatures.
                foreach (var signature in signatories.Where(s => Data.CertificateValidationResult.Unvalidated == s.Status))
                    ValidateSignature(subject, signature, certificate.Disposition, certificate.ContingentRestriction);

                // Not all signatures were successful.
                if (signatories.Any(s => Data.CertificateValidationResult.Validated != s.Status))
                    return Data.CertificateValidationResult.InvalidSignature;

                // Validation of each signature successful.
                return Data.CertificateValidationResult.Validated;
            }
            else
                return Data.CertificateValidationResult.SubjectMissing;
        }
        /// <summary>
        /// Gets a cipher driver instance that can process the algorithm.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        protected internal Abstract.IAlgorithmDriver SelectDriver(System.Security.Cryptography.AsymmetricAlgorithm key)
        {
            // RSA is tested before ECDsa; any other algorithm throws instead of returning null.
            if (key is System.Security.Cryptography.RSA _rsa)
            {
                return new Drivers.RSADriver();
            }
            else if (key is System.Security.Cryptography.ECDsa _ec)
            {
                return new Drivers.ECDsaDriver();
            }
            else
                throw new System.NotImplementedException($"E5067-14: algorithm [{key}] is not supported.");
        }

        /// <summary>
        /// Converts the key argument to a <see cref="System.Security.Cryptography.AsymmetricAlgorithm"/> instance.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private System.Security.Cryptography.AsymmetricAlgorithm ConvertToKeyObject(object key)
        {
            // A raw key is decoded first so that it reaches the CubeNetPublicKeyInfo branch below.
            if (key is Data.RawPublicKeyInfo)
            {
                key = LoadPublicKey(key);
            }

            if (key is CubeNetPublicKeyInfo)
            {
                return ((CubeNetPublicKeyInfo)key).KeyObject;
            }
            else if (key is System.Security.Cryptography.AsymmetricAlgorithm)
            {
                return (System.Security.Cryptography.AsymmetricAlgorithm)key;
            }
            else
                throw new System.ArgumentException($"E5082-26: argument [{key}] was not accepted.");
        }
        /// <summary>
        /// Converts the certificate argument to an instance where all public-key
        /// members are loaded <see cref="CubeNetPublicKeyInfo"/> instances.
        /// </summary>
        /// <param name="certificate"></param>
        /// <returns></returns>
        private Data.CubeNetCertificate ConvertCertificateRawItems(Data.CubeNetCertificate certificate)
        {
            CheckArgument(certificate != null);
            CheckArgument(certificate.Subject != null);
            CheckArgument(certificate.Subject.PublicKey != null);
            CheckArgument(certificate.Signatures != null && certificate.Signatures.Length != 0, $"E5195-07: certificate signature was missing.");
            // Replaces raw keys with loaded instances so that Verify and the key-identifier
            // comparisons work on loaded keys.
            certificate.Subject.PublicKey = LoadPublicKey(certificate.Subject.PublicKey);
            foreach (var signature in certificate.Signatures)
                signature.PublicKey = signature.PublicKey != null ? LoadPublicKey(signature.PublicKey) : null;

            return certificate;
        }
        /// <summary>
        /// Generates a private key.
        /// </summary>
        /// <returns>The key.</returns>
        private static System.Security.Cryptography.RSA GeneratePrivateKey()
        {
            var privatekey = System.Security.Cryptography.RSA.Create(2048);
            return privatekey;
        }
        /// <summary>
        /// Creates a substitute certificate by exporting the certificate with a randomized Base32
        /// password and importing it again with an exportable private-key.
        /// </summary>
        /// <param name="certificate"></param>
        /// <returns></returns>
        private static System.Security.Cryptography.X509Certificates.X509Certificate2 MakeExportable(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            // 64 random bytes give the Base32 password; the pfx exists only in memory between
            // export and import.
            byte[] content = new byte[64];
            System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(content);
            var password = content.ToBase32();
            content = certificate.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Pfx, password);
            certificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(content, password
                , System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.Exportable | System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.PersistKeySet);
            return certificate;
        }
        /// <summary>
        /// Generates the credential (pfxfile) for a pre-assigned subject.
        /// </summary>
        /// <param name="filename">The pfx file name.</param>
        /// <param name="subject">The certificate subject distinguished name.</param>
        /// <remarks>
        /// The self-signed certificate is valid for ten years and stored with an empty password.
        /// </remarks>
        private void GenerateCredential(string filename, string subject)
        {
            var utcnow = System.DateTime.UtcNow;
            // The validity start is truncated to midnight UTC, for example 14:37 becomes 00:00 of
            // the same day, and the certificate ends ten years later.
            utcnow = new System.DateTime(utcnow.Year, utcnow.Month, utcnow.Day);
            System.Security.Cryptography.RSA privatekey = null;
            System.Security.Cryptography.CngKey keys = null;

            try
            {
                privatekey = GeneratePrivateKey();
                #region Create Certificate

                System.Security.Cryptography.X509Certificates.CertificateRequest request = new System.Security.Cryptography.X509Certificates.CertificateRequest(subject, privatekey, System.Security.Cryptography.HashAlgorithmName.SHA256, System.Security.Cryptography.RSASignaturePadding.Pkcs1);
                var selfcert = request.CreateSelfSigned(utcnow, utcnow.AddYears(10));
                // The empty password matches the one CredentialTryLoad uses to read the file back.
                var content = selfcert.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Pfx, string.Empty);

                System.IO.File.WriteAllBytes(filename, content);

                Trace($"M5121-10: CUBE network credential {selfcert.GetCertHashString()} generated to {filename.Quote()}:");
                #endregion
            }
            catch (System.Exception failed) { throw failed.PreserveStackTrace(); }

            finally
            {
                privatekey?.Dispose();
                keys?.Dispose();
            }
        }
        /// <summary>
        /// Attempts to load a key container from the default security folder.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private System.Security.Cryptography.X509Certificates.X509Certificate2 CredentialTryLoad(string filename)
        {
            System.Security.Cryptography.X509Certificates.X509Certificate2 selfcert = null;

            try
            {
                if (System.IO.File.Exists(filename))
                {
                    Trace($"M5121-15: loading {filename.Quote()} ...");

                    var content = System.IO.File.ReadAllBytes(filename);
                    // The same empty password that GenerateCredential uses when writing.
                    selfcert = LoadPfx(content, string.Empty);

                    if (!selfcert.HasPrivateKey)
                    {
                        throw new System.ApplicationException($"E5121-07: container {filename.Quote()} private-key unavailable.");
                    }
                }
            }
            catch (System.Exception failed)
            {
                // Every failure becomes a null result plus a warning, which lets OpenKey
                // regenerate the credential.
                selfcert = null;

                Warning(true, $"W5121-06: CUBE security failed to load credential from {filename.Quote()}, regenerate ...", failed);
            }

            return selfcert;
        }
        private System.Security.Cryptography.X509Certificates.X509Certificate2 LoadPfx(byte[] content, string password)
        {
            var flag = System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.Exportable | System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.PersistKeySet;
            var certificates = new System.Security.Cryptography.X509Certificates.X509Certificate2Collection();
            // PersistKeySet keeps the imported private key after the certificate object is
            // released.
            certificates.Import(content, password, flag);
            if (0 == certificates.Count)
                throw new System.ArgumentException("E4680-32: key container does not contain any certificates.");

            var value = certificates[0];

            if (!value.HasPrivateKey)
                throw new System.ArgumentException("E4680-33: certificate private-key required.");

            return value;
        }
    }
}
