/*
 * Loads, encodes and uses RSA keys and X.509 credentials, and builds and checks its own signed
 * Certificate objects. Keys come in through Load, LoadPublicKey and ConvertToKeyObject, which
 * unwrap certificates, collections, raw encodings and RSA objects in loops until an RSA-backed
 * CUBEPublicKeyInfo or AsymmetricAlgorithm is left. Encrypt, Decrypt, Sign and Verify then hand
 * that key to the driver picked by SelectDriver. The default private key is resolved lazily: a key
 * set through SetDefaultKey wins, then a PFX named by DefaultPfxFileName, then a self-signed
 * credential made on first use in a per-user folder. Signing and validation both rebuild the same
 * BER bytes with EncodeCertificateTBS, so both sides must agree on every encoded field.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using Common;

using Serialization;
using Serialization.BER;

using BRIVOTEC.Security.Converters;
using BRIVOTEC.Security.Data;
using BRIVOTEC.Security.Drivers;
using BRIVOTEC.Security.X4036;

namespace BRIVOTEC.Security.Abstract
{
  // [ICUBEService]
  //
  // Wraps the x4036 and provides CUBE network and client authentication.
  public abstract class CubeNetSecurityProvider : ISecurityProvider, IServiceProvider, IDisposable
  {
    // [CONSTRUCTION]
    //

    readonly Lazy<AsymmetricAlgorithm>
                                      _automatickey;
    /// <summary>
    /// Both lazies are built in the constructor but run their factories only on first access. With
    /// the default Lazy mode, an exception thrown by a factory is cached and thrown again on every
    /// later access.
    /// </summary>
    readonly Lazy<string>             _securitydirectory;
    /// <summary>
    /// Explicit default key from SetDefaultKey. When set, GetDefaultKey never evaluates the
    /// automatic key. Null means fall back to the automatic key.
    /// </summary>
    AsymmetricAlgorithm               _defaultkey;

    // [ICUBEService]
    //
    public CubeNetSecurityProvider()
    {
      // ValidateAutomaticDefaultKey reads DefaultPfxFileName only when first evaluated. A file
      // name set after that has no effect.
      _automatickey     = new Lazy<AsymmetricAlgorithm>(ValidateAutomaticDefaultKey);
      _securitydirectory= new Lazy<string>(ValidateSecurityDirectory);
    }

    // [PROPERTIES]
    //

    // Returned property SecurityDirectory.
    public string SecurityDirectory=> _securitydirectory.Value;

    // Returned property DefaultKey.
    public object DefaultKey=> GetDefaultKey();

    /// <summary>
    /// Read once, when the automatic default key is first evaluated. Null selects the generated
    /// container in SecurityDirectory instead.
    /// </summary>
    public string DefaultPfxFileName { get; set; }

    // [SUPPORT]
    //

    protected bool Verbose=> ClassTrace.IsTraceEnabled(typeof(CubeNetSecurityProvider));

    /// <summary>
    /// In builds without DEBUG, calls to this overload are removed, and so is the evaluation of
    /// their arguments, including the string concatenations in the callers' messages.
    /// </summary>
    [Conditional("DEBUG")]
    protected void Trace(string message, params object[] data)
    {
      // Passing Verbose means messages are written only when tracing is enabled for this class.
      Trace(Verbose, LogSeverity.Trace, message, data);
    }

    /// <summary>
    /// The header pads the runtime type name to 30 characters, left aligned, so a derived provider
    /// logs under its own name.
    /// </summary>
    protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
    {
      if (condition)
        Log.Create(severity).
          WithHeader("[{0,-30}] {1}", GetType().Name, message).
          WithData(data).
          Submit();
    }

    protected void Warning(bool condition, string message, params object[] data)
    {
      if (condition)
        Log.Create(LogSeverity.Warning).
          WithHeader("[{0,-30}] {1}", GetType().Name, message).
          WithData(data).
          Submit();
    }

    /// <summary>
    /// Turns a failed precondition into an ArgumentException that carries the given message.
    /// </summary>
    protected void CheckArgument(bool condition, string message)
    {
      if (!condition)
        throw new ArgumentException(message);
    }

    /// <summary>
    /// Used only by LoadBinary; a null note gives the generic BER rejection message.
    /// </summary>
    void DecodeCheck(bool expression, string note= null)
    {
      if (!expression)
        throw new ArgumentException(note ?? "E4056-02: BER encoding not accepted.");
    }

    // [DISPOSABLE]
    //

    public void Dispose()
    {
      Dispose(true);
      // Finalization is suppressed because cleanup is left to the virtual Dispose(bool) that
      // derived classes override.
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Empty here; Dispose() always passes true.
    /// </summary>
    protected virtual void Dispose(bool disposed)
    {
    }

    // [IServiceProvider]
    //
    public virtual object GetService(Type serviceType)
    {
      // Resolves no services unless a derived class overrides this.
      return null;
    }

    /// <summary>
    /// Runs once through the _securitydirectory lazy, so the folder is computed and created at most
    /// once per instance.
    /// </summary>
    protected virtual string ValidateSecurityDirectory()
    {
      string                          iroot;

      iroot= Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
      iroot= Path.Combine(iroot, "QUASADEX", "Security", "PFX");

      // CreateDirectory also creates missing parent folders, so OpenKey can write a credential
      // file straight into this path.
      if (!Directory.Exists(iroot))
        Directory.CreateDirectory(iroot);

      Trace("M5121-05: using directory "+ iroot.Quote()+ ".");

      return iroot;
    }

    /// <summary>
    /// Runs once through the _automatickey lazy. A named PFX is used when DefaultPfxFileName is
    /// set; otherwise the generated container "cubenetdefaultkey" is opened.
    /// </summary>
    protected virtual AsymmetricAlgorithm ValidateAutomaticDefaultKey()
    {
      AsymmetricAlgorithm             ikey;

      if (DefaultPfxFileName != null)
      {
        X509Certificate2              icertificate;

        // Unlike OpenKey, a missing or unreadable named PFX is not regenerated: CredentialTryLoad
        // returns null and this throws.
        if ((icertificate= CredentialTryLoad(DefaultPfxFileName)) != null)
          ikey= CubeNetSecurityConverter.GetPrivateKey(icertificate);
        else
          throw new ApplicationException("E5168-14: unable to load private-key from "+ DefaultPfxFileName.Quote()+ ".");
      }
      else
        ikey= OpenKey("cubenetdefaultkey");

      // Test-signs with the key, so a key that cannot sign is rejected here. Because the lazy
      // caches exceptions, DefaultKey keeps throwing afterwards.
      if (!IsPrivateKeyAvailable(ikey))
        throw new ApplicationException("E5168-11: private key unavailable.");

      return ikey;
    }

    /// <summary>
    /// The container is a PFX file named exactly after the container, with no extension, inside
    /// SecurityDirectory. Example: "cubenetdefaultkey" maps to SecurityDirectory/cubenetdefaultkey
    /// with subject "CN=cubenetdefaultkey".
    /// </summary>
    protected virtual AsymmetricAlgorithm OpenKey(string containername)
    {
      string                          inameid, ifullname;
      X509Certificate2                ikeycertificate= null;

      inameid           = "CN="+ containername;
      ifullname         = Path.Combine(SecurityDirectory, containername);

      // If the file is missing, unreadable or lacks a private key, a new self-signed credential is
      // written over that path.
      if ((ikeycertificate= CredentialTryLoad(ifullname)) == null)
      {
        GenerateCredential(ifullname, inameid);

        // Loading again confirms that the file just written reads back with its private key.
        if ((ikeycertificate= CredentialTryLoad(ifullname)) == null)
          throw new ApplicationException("E5121-17: container "+ ifullname.Quote()+ " failed to generate credential.");
      }

      AsymmetricAlgorithm             ikey= CubeNetSecurityConverter.GetPrivateKey(ikeycertificate);

      Trace("M5121-10: using credential "+ ikeycertificate.Subject.Quote()+ " key ["+ ikey+ "].");

      return ikey;
    }

    /// <summary>
    /// Opens the container, generating it if needed, and wraps its private key as a
    /// CUBEPublicKeyInfo. The HasPrivateKey flag of that object reflects a test signature.
    /// </summary>
    public virtual CUBEPublicKeyInfo CreatePublicKey(string containername)
    {
      CUBEPublicKeyInfo               ikey= LoadPublicKey(OpenKey(containername));

      Trace("M4068-03: private key "+ ikey.KeyIdentifier+ " generated:", BERExtensions.ToPrettyString(BERNode.Parse(ikey.Encoded)));

      return ikey;
    }

    /// <summary>
    /// Builds a certificate signed by signerkey over the encoded subject, disposition and
    /// timestamp. Nothing is checked against an existing certificate chain.
    /// </summary>
    public virtual Certificate CreateCertificate(object signerkey, Subject subject, CertificateDisposition disposition)
    {
      CheckArgument(signerkey != null, "E4073-05: certificate signer key required.");
      CheckArgument(subject != null, "E4073-06: certificate subject required.");

      Certificate                     icertificate;
      Signature                       isignature;
      CUBEPublicKeyInfo               isignerkey;
      DateTime                        itstamp;
      byte[]                          itobesigned;

      // The same timestamp goes into the signed bytes and into TimeCreated, so ValidateSignature
      // can rebuild identical bytes later.
      itstamp           = TimestampFactory.GetNextTimestamp();
      itobesigned       = EncodeCertificateTBS(subject, disposition, itstamp);

      isignerkey        = LoadPublicKey(signerkey);

      // HasPrivateKey comes from a test signature in LoadRsaKey, so a public-only key fails here
      // rather than inside Sign.
      CheckArgument(isignerkey.HasPrivateKey, "E5121-19: signer ["+ isignerkey+ "] private-key required.");

      isignature        = new Signature();
      isignature.Verifier = Sign(isignerkey, itobesigned);
      isignature.TimeCreated
                        = itstamp;

      // Key identifiers are hashes of the public key encoding. When signer and subject share a key
      // (self-signed), the signature carries no key, and ValidateSignature falls back to the
      // subject's key.
      if (isignerkey.KeyIdentifier != subject.PublicKey.KeyIdentifier)
        isignature.PublicKey
                        = isignerkey;

      icertificate      = new Certificate();
      icertificate.Disposition
                        = disposition;
      icertificate.Signatures
                        = new[] { isignature };
      icertificate.Subject
                        = subject;

      return icertificate;
    }

    /// <summary>
    /// The context receives this provider for its own key and crypto calls.
    /// </summary>
    public virtual IAuthenticationContext CreateAuthenticationContext(bool client)
    {
      return new X4036AuthenticationContext(this, client, null);
    }

    public virtual ProtectedStream CreateProtectedStream(IAuthenticationContext ac, bool inbound)
    {
      return new X4036ProtectedStream(this, ac, inbound);
    }

    public virtual Subject CreateSubject(string name, object publickey)
    {
      return new Subject(name, LoadPublicKey(publickey));
    }

    // [ISecurityProvider]
    //

    // Loads X509Certificate2 or RSA from the argument provided.
    public virtual object Load(object argument, SecurityLoadParameters parameters= null)
    {
      object                          iresult;

      // Null parameters become defaults so that LoadFile can always read Password.
      parameters      = parameters != null ? parameters : new SecurityLoadParameters();

      if (argument == null)
        throw new ArgumentNullException("argument");

      // Strings are file paths to a certificate container, and byte arrays are DER public key
      // structures decoded to an RSA object. Certificates and algorithm objects become
      // CUBEPublicKeyInfo. The result type therefore depends on the argument type.
      if (argument is string)
        // [.PFX]
        iresult       = LoadFile((string)argument, parameters);
      else if (argument is byte[])
        iresult       = LoadBinary((byte[])argument, parameters);
      else if (argument is X509Certificate2)
        iresult       = LoadPublicKey((X509Certificate2)argument);
      else if (argument is AsymmetricAlgorithm)
        iresult       = LoadPublicKey((AsymmetricAlgorithm)argument);
      else if (argument != null)
        throw new NotSupportedException("E4048-02: argument ["+ argument.GetType().Name+ "] was not accepted.");
      else throw new ArgumentException("E4074-04: argument required.");

      return iresult;
    }

    // Returns the CUBEPublicKeyInfo represented by argument.  The argument is expected to contain the 
    // superset of available key-formats.
    public virtual CUBEPublicKeyInfo LoadPublicKey(object argument)
    {
      // Each pass either produces the result or turns the argument into a simpler form. Example: a
      // certificate collection becomes its first certificate, then an RSA key, then an
      // X4036PublicKeyInfo, over three passes.
      object                          ioriginal= argument;
      CUBEPublicKeyInfo               ipublickey = null;

      do
      {
        if (argument is RSA)
          // Raw RSA private or public key given.
          ipublickey      = LoadRsaKey((RSA)argument);
        else if (argument is RawPublicKeyInfo)
          // Encoded public key load.
          argument        = Load(((RawPublicKeyInfo)argument).Encoded);
        else if (argument is CUBEPublicKeyInfo)
          // Loaded public keys are mutable.
          ipublickey      = (CUBEPublicKeyInfo)argument;
        else if (argument is X509Certificate2Collection && 0 < ((X509Certificate2Collection)argument).Count)
          // Accept first certificate from collection.
          argument        = ((X509Certificate2Collection)argument)[0];
        else if (argument is X509Certificate2)
          // In the .NET implementation extracting the public RSA key will also extract the private key, if available.
          argument        = ((X509Certificate2)argument).HasPrivateKey ? ((X509Certificate2)argument).GetRSAPrivateKey() : ((X509Certificate2)argument).GetRSAPublicKey();
        else if (argument != null)
          throw new NotSupportedException("E4058-22: public key argument type ["+ argument.GetType().FullName+ "] was not accepted.");
        else throw new ArgumentException("E4074-02: public key argument required.");
      }
      while (ipublickey == null);

      // Traces only when a conversion took place; a CUBEPublicKeyInfo passed in is returned as the
      // same instance.
      if (!ReferenceEquals(ioriginal, ipublickey))
        Trace("M5059-10: loaded public key from "+ ioriginal?.GetType()?.Name?.SQLIDQuote()+ " -> ("+ ipublickey.HasPrivateKey+ ", "+ ipublickey.KeyIdentifier+ ") -> ["+ ipublickey+ "]", Log.GetStackTrace());


      return ipublickey;
    }

    public virtual Certificate LoadCertificate(object argument)
    {
      Certificate                     iresult;

      // The certificate is changed in place and the same instance is returned.
      if (argument is Certificate)
        // Convert argument object raw items to internally recognized object type.
        iresult       = ConvertCertificateRawItems(argument as Certificate);
      else
        throw new NotSupportedException("E4060-01: certificate argument ["+ argument+ "] was not supported.");

      return iresult;
    }

    // Encodes argument in the given format.  The argument may be a certificate, x509, RSA, generic keyed object.
    public virtual byte[] Encode(object argument, SecurityFormat format)
    {
      // The loop reduces the argument step by step until it is a byte array. Example: Subject,
      // then its public key object, then the RSA KeyObject, then the encoded public parameters.
      byte[]                          iresult;
      DisposalContext                 idisposal= new DisposalContext(true);
      object                          ioriginal= argument;

      try
      {
        while (true)
        {
          if (argument is byte[])
          {
            iresult   = (byte[])argument;
            break;
          }
          else if (argument is Subject)
            // Encode as public key: 
            argument  = ((Subject)argument).PublicKey;
          else if (argument is X4036PublicKeyInfo)
            // X4036's KeyObject may contain private keys.
            argument  = ((X4036PublicKeyInfo)argument).KeyObject;
          else if (argument is RawPublicKeyInfo)
            // Encoded 
            argument  = ((RawPublicKeyInfo)argument).Encoded;
          else if (argument is X509CertificateCollection)
          {
            // Exactly one certificate is required; both empty and multi-certificate collections
            // are rejected.
            if (1 != ((X509CertificateCollection)argument).Count)
              throw new ArgumentException("E4048-05: certificate collection must contain a single certificate.");

            argument  = (argument as X509CertificateCollection)[0];
          }
          else if (argument is X509Certificate2)
          {
            // PublicKey yields the certificate's public key structure; Binary yields the DER
            // certificate. Other formats are rejected for certificates.
            switch (format)
            {
              case SecurityFormat.PublicKey:
                argument  = CubeNetSecurityConverter.GetSubjectPublicKeyInfo((X509Certificate2)argument);
                break;
              case SecurityFormat.Binary:
                // Don't disallow encoding of private data here, it's up to the certificate code to automatically select public/
                // private.  Findings are that for x509 certificates it returns the public key only ...
                argument  = ((X509Certificate2)argument).Export(X509ContentType.Cert);
                break;
              default:
                throw new ArgumentException("E4048-07: argument ["+ argument+ "] format "+ format.ToString()+ " was not supported.");
            }
          }
          else if (argument is RSA)
            // Encode as public key:
            argument  = CubeNetSecurityConverter.EncodeRSAParametersPublicKey(((RSA)argument).ExportParameters(false));
          else if (argument != null)
            throw new NotSupportedException("E4048-02: argument ["+ argument+ "] cannot be encoded.");
          else throw new ArgumentException("E4049-06: argument required ["+ ioriginal?.GetType()?.Name+ "].");
        }
      }
      finally
      {
        idisposal.Dispose();
      }

      return iresult;
    }

    public virtual byte[] Decrypt(object key, byte[] content, SecurityEncryptParameters parameters= null)
    {
      AsymmetricAlgorithm             ikey;
      byte[]                          iresult;
      DisposalContext                 idisposal= new DisposalContext(true);

      try
      {
        // Accepts raw encodings, CUBEPublicKeyInfo or AsymmetricAlgorithm, and passes the
        // resulting algorithm object to the driver. Encrypt, Sign and Verify follow the same
        // steps.
        ikey          = ConvertToKeyObject(key);
        iresult       = SelectDriver(ikey).Decrypt(ikey, content);
      }
      finally
      {
        idisposal?.Dispose();
      }

      return iresult;
    }

    public virtual byte[] Encrypt(object key, byte[] content, SecurityEncryptParameters parameters= null)
    {
      AsymmetricAlgorithm             ikey;
      byte[]                          iresult;
      DisposalContext                 idisposal= new DisposalContext(true);

      try
      {
        ikey          = ConvertToKeyObject(key);
        iresult       = SelectDriver(ikey).Encrypt(ikey, content);
      }
      finally
      {
        idisposal?.Dispose();
      }

      return iresult;
    }

    public virtual byte[] Sign(object key, byte[] content)
    {
      AsymmetricAlgorithm             ikey;
      byte[]                          iresult;
      DisposalContext                 idisposal= new DisposalContext(false);

      try
      {
        ikey          = ConvertToKeyObject(key);
        // Signing needs a key object that holds a private key; a public-only key fails inside the
        // driver.
        iresult       = SelectDriver(ikey).Sign(ikey, content);
      }
      finally
      {
        idisposal?.Dispose();
      }

      return iresult;
    }

    public virtual bool Verify(object key, byte[] content, byte[] signature)
    {
      AsymmetricAlgorithm             ikey;
      bool                            iresult;
      DisposalContext                 idisposal= new DisposalContext(false);

      try
      {
        ikey          = ConvertToKeyObject(key);
        iresult       = SelectDriver(ikey).Verify(ikey, content, signature);
      }
      finally
      {
        idisposal?.Dispose();
      }

      return iresult;
    }

    public virtual CertificateValidationResult ValidateCertificate(Certificate certificate)
    {
      // Raw keys in the subject and signatures are replaced in place with loaded keys before any
      // check runs.
      certificate       = ConvertCertificateRawItems((Certificate)certificate);

      Subject                         isubject;
      CertificateValidationResult     iresult;

      // Checks stop at the first failure, in this order: subject, public key, network name,
      // signatures. An empty network name passes; only null gives NoHostName.
      if ((isubject= certificate.Subject) == null)
        iresult       = CertificateValidationResult.NoSubject;
      else if (isubject.PublicKey == null)
        iresult       = CertificateValidationResult.NoPublicKey;
      else if (isubject.NetworkName == null)
        iresult       = CertificateValidationResult.NoHostName;
      else if (certificate.Signatures == null || !certificate.Signatures.Any())
        iresult       = CertificateValidationResult.NoVerifier;
      else
      {
        iresult       = CertificateValidationResult.OK;

        // Every signature must verify. Example: with two signatures, a bad second one turns the
        // result into BadVerifier even though the first verified.
        foreach (Signature isignature in certificate.Signatures)
          if (!ValidateSignature(isubject, isignature, certificate.Disposition))
          {
            iresult   = CertificateValidationResult.BadVerifier;
            break;
          }
      }
      return iresult;
    }

    // [OPERATIONS]
    //

    // Returns the algorithm driver for the key.
    protected internal IAlgorithmDriver SelectDriver(AsymmetricAlgorithm key)
    {
      IAlgorithmDriver                iresult;

      // Only RSA keys are supported, and a new driver is created for each call.
      if (key is RSA)
        iresult       = new RSADriver();
      else
        throw new NotSupportedException("E5067-14: algorithm ["+ key+ "] is not supported.");

      return iresult;
    }

    AsymmetricAlgorithm ConvertToKeyObject(object key)
    {
      AsymmetricAlgorithm             iresult;

      // Raw encodings are decoded first, so the CUBEPublicKeyInfo branch below supplies their
      // KeyObject.
      if (key is RawPublicKeyInfo)
        key           = LoadPublicKey(key);

      if (key is CUBEPublicKeyInfo)
        iresult       = ((CUBEPublicKeyInfo)key).KeyObject;
      else if (key is AsymmetricAlgorithm)
        iresult       = (AsymmetricAlgorithm)key;
      else
        throw new ArgumentException("E5082-26: argument ["+ key+ "] was not accepted.");

      return iresult;
    }

    /// <summary>
    /// Keys already loaded as CUBEPublicKeyInfo pass through LoadPublicKey unchanged; null keys
    /// stay null.
    /// </summary>
    Certificate ConvertCertificateRawItems(Certificate certificate)
    {
      // Convert raw formats to defined interfaces:
      if (certificate.Subject != null)
        certificate.Subject.PublicKey= certificate.Subject.PublicKey != null ? LoadPublicKey(certificate.Subject.PublicKey) : null;

      if (certificate.Signatures != null)
        foreach (Signature isignature in certificate.Signatures)
          isignature.PublicKey= isignature.PublicKey != null ? LoadPublicKey(isignature.PublicKey) : null;

      return certificate;
    }

    static RSA GeneratePrivateKey()
    {
      RSA                             iresult;

      // Every generated credential uses a 2048-bit RSA key.
      iresult       = RSA.Create(2048);

      return iresult;
    }

    static RSA DecodePublicKey(byte[] bytes)
    {
      RSA                             iresult;
      RSAParameters                   ikey;

      // The result holds public parameters only, so it can verify and encrypt but cannot sign or
      // decrypt.
      ikey          = CubeNetSecurityConverter.DecodeRSAParametersPublicKey(bytes);
      iresult       = RSA.Create();
      iresult.ImportParameters(ikey);

      return iresult;
    }

    static X509Certificate2 MakeExportable(X509Certificate2 certificate)
    {
      byte[]                          ibytes= new byte[64];
      string                          ipassword;

      RandomNumberGenerator.Create().GetBytes(ibytes);
      ipassword     = ibytes.ToBase32();
      ibytes        = certificate.Export(X509ContentType.Pfx, ipassword);

      certificate= new X509Certificate2(ibytes, ipassword, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

      return certificate;
    }

    /// <summary>
    /// Writes a self-signed PFX for the given subject name to filename, replacing any existing
    /// file.
    /// </summary>
    void GenerateCredential(string filename, string subject)
    {
      DateTime                        itoday;
      RSA                             ikey          = null;
      CertificateRequest              irequest;
      X509Certificate2                icertificate  = null;
      CngKey                          icngkey       = null;

      try
      {
        itoday          = DateTime.UtcNow;
        // Validity starts at the beginning of the current UTC day. Example: a key generated at
        // 15:30 is valid from 00:00 that day until the same date ten years later.
        itoday          = new DateTime(itoday.Year, itoday.Month, itoday.Day);

        ikey            = GeneratePrivateKey();
        irequest        = new CertificateRequest(subject, ikey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        icertificate    = irequest.CreateSelfSigned(itoday, itoday.AddYears(10));

        // The empty export password matches the string.Empty that CredentialTryLoad passes to
        // LoadPfx.
        byte[]        ibytes= icertificate.Export(X509ContentType.Pfx, string.Empty);

        File.WriteAllBytes(filename, ibytes);

        Trace("M5121-10: CUBE network credential "+ icertificate.GetCertHashString()+ " generated to "+ filename.Quote()+ ":");
      }
      finally
      {
        ikey?.Dispose();
        icngkey?.Dispose();
      }
    }

    // Returns an identity loaded from an arbitrary container.  Returns null if the resource description could not be
    // load or the resource could not be decoded.
    X509Certificate2 CredentialTryLoad(string filename)
    {
      // A missing file returns null without a warning. Any failure while reading or importing logs
      // a warning and also returns null, so callers only see null.
      byte[]                          ibytes;
      X509Certificate2                iresult= null;

      try
      {
        if (File.Exists(filename))
        {
          Trace("M5121-15: loading "+ filename.Quote()+ " ...");

          ibytes              = File.ReadAllBytes(filename);
          iresult             = LoadPfx(ibytes, string.Empty);

          if (!iresult.HasPrivateKey)
            throw new ApplicationException("E5121-07: container "+ filename.Quote()+ " private-key unavailable.");
        }
      }
      catch (Exception x)
      {
        iresult             = null;

        Warning(true, "W5121-06: CUBE security failed to load credential from "+ filename.Quote()+ ", regenerate ...", x);
      }

      return iresult;
    }

    // Imports a credential from a private-key certificate container.  Any other certificates in the container are not loaded.
    X509Certificate2 LoadPfx(byte[] content, string password)
    {
      X509Certificate2Collection        iresult;
      // Exportable with PersistKeySet keeps the imported private key usable and exportable after
      // the call returns.
      X509KeyStorageFlags               istorageflags   = X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet;

      iresult                           = new X509Certificate2Collection();
      iresult.Import(content, password, istorageflags);

      if (iresult.Count == 0)
        throw new ArgumentException("E4680-32: key container does not contain any certificates.");

      X509Certificate2                  icertificate;

      // Only the first certificate is used; it must carry a private key.
      icertificate                      = iresult[0];

      if (!icertificate.HasPrivateKey)
        throw new ArgumentException("E4680-33: certificate private-key required.");

      return icertificate;
    }

    AsymmetricAlgorithm GetDefaultKey()
    {
      AsymmetricAlgorithm             iresult;

      // A key set through SetDefaultKey takes precedence, and the automatic key is evaluated only
      // when none is set.
      iresult       = _defaultkey ?? _automatickey.Value;

      // The test signature runs on every DefaultKey access.
      if (!IsPrivateKeyAvailable(iresult))
        throw new ApplicationException("E5168-13: private key unavailable.");

      return iresult;
    }

    void ISecurityProvider.SetDefaultKey(object argument)
    {
      RSA                             ikey= null;

      // The default key can only be replaced before the automatic key has been evaluated.
      if (_automatickey.IsValueCreated)
        throw new InvalidOperationException("E5168-10: key already created.");

      // A certificate is turned into its RSA private key on the next pass. A certificate without
      // an RSA private key yields null, which takes the null branch and clears the default key.
      while (ikey == null)
      {
        if (argument is RSA)
          ikey        = (RSA)argument;
        else if (argument is X509Certificate2)
          argument    = ((X509Certificate2)argument).GetRSAPrivateKey();
        else if (argument == null)
        {
          _defaultkey = null;
          return;
        }
        else throw new ArgumentException("E5082-24: default key argument ["+ argument.GetType().Name+ "] was not supported.");
      }

      // The key must be able to sign; it is checked with a test signature.
      if (ikey != null && !IsPrivateKeyAvailable(ikey))
        throw new ApplicationException("E5168-11: private key unavailable.");

      Trace("M5082-23: using key ["+ ikey+ "].");

      _defaultkey         = ikey;
    }

    /// <summary>
    /// Builds the bytes that are signed: a BER SEQUENCE holding the UTF-8 network name, the public
    /// key structure, the disposition tagged [1] and the timestamp ticks tagged [2].
    /// </summary>
    byte[] EncodeCertificateTBS(Subject subject, CertificateDisposition disposition, DateTime timesigned)
    {
      byte[]                          ipubickeyinfo;
      BERNode                         ipubickeytbs,
                                      iresult;

      ipubickeyinfo       = Encode(subject.PublicKey, SecurityFormat.PublicKey);
      ipubickeytbs        = BERNode.Parse(ipubickeyinfo);
      iresult             = BERNode.CreateSequence();

      iresult.Nodes.Add(BERNode.CreateUTF8String(subject.NetworkName));
      // Copies the child nodes of the parsed public key structure into a new SEQUENCE. The key
      // fields are signed, not their original outer wrapper.
      iresult.Nodes.Add(BERNode.CreateSequence(ipubickeytbs.Nodes.ToArray()));
      iresult.Nodes.Add(BERNode.CreateContextSpecific(1, BERNode.CreateSignedInteger((int)disposition)));
      // Ticks are 100-nanosecond units, so a timestamp that differs even slightly gives different
      // bytes and a failed check.
      iresult.Nodes.Add(BERNode.CreateContextSpecific(2, BERNode.CreateSignedInteger(timesigned.Ticks)));

      return iresult.GetOuterBytes();
    }

    // Returns true if the certificate's self-signed signature and/or chain signature verification is successful.
    bool ValidateSignature(Subject subject, Signature signature, CertificateDisposition disposition)
    {
      bool                            iresult;
      byte[]                          itobesigned;
      CUBEPublicKeyInfo               isignerkey;

      // Uses the signature's own TimeCreated so the bytes match those built in CreateCertificate.
      itobesigned   = EncodeCertificateTBS(subject, disposition, signature.TimeCreated);
      // A null signature key marks a self-signature, so the subject's key verifies it.
      isignerkey    = signature.PublicKey ?? subject.PublicKey;

      if ((iresult= Verify(isignerkey, itobesigned, signature.Verifier)) == false)
        Warning(true, "W4068-10: signature validation failed.");

      return iresult;
    }

    // Determines if key can sign.
    bool IsPrivateKeyAvailable(AsymmetricAlgorithm key)
    {
      // Signs 16 random bytes. Any exception, including the one thrown for non-RSA keys, counts as
      // "cannot sign".
      bool                            iresult;

      try
      {
        byte[]                        idata;

        if (key is RSA)
        {
          idata       = new byte[16];
          RandomNumberGenerator.Create().GetBytes(idata);
          ((RSA)key).SignData(idata, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
        else throw new NotSupportedException();

        iresult       = true;
      }
      catch (Exception)
      {
        iresult       = false;
      }

      return iresult;
    }

    // Determines if key can be exported.
    bool IsPrivateKeyExportable(object key)
    {
      bool                            iresult;

      try
      {
        if (key is RSA)
          ((RSA)key).ExportParameters(true);
        else throw new NotSupportedException();

        iresult       = true;
      }
      catch (Exception)
      {
        iresult       = false;
      }

      return iresult;
    }

    protected virtual CUBEPublicKeyInfo LoadRsaKey(RSA rsa)
    {
      CUBEPublicKeyInfo               iresult;
      bool                            ihasprivate;
      byte[]                          iencoding;
      string                          isubjectkeyid;

      ihasprivate   = false;
      // The identifier is the Base32 text of the SHA-1 hash of the public key encoding. A private
      // key and its public half therefore get the same identifier, which CreateCertificate relies
      // on.
      iencoding     = Encode(rsa, SecurityFormat.PublicKey);
      isubjectkeyid = iencoding.ToSHA1().ToBase32();
      ihasprivate   = IsPrivateKeyAvailable(rsa);

      iresult       = new X4036PublicKeyInfo(isubjectkeyid, rsa, iencoding, ihasprivate);

      return iresult;
    }

    X509Certificate2 LoadFile(string filename, SecurityLoadParameters parameters)
    {
      // EphemeralKeySet keeps imported private keys in memory instead of storing them on disk.
      X509KeyStorageFlags             iflags        = X509KeyStorageFlags.EphemeralKeySet;
      X509Certificate2Collection      icollection;

      icollection                   = new X509Certificate2Collection();
      icollection.Import(filename, parameters.Password, iflags);

      // Anything other than exactly one certificate, including an empty container, is rejected.
      if (1 != icollection.Count)
        throw new ArgumentException("E5121-18: container contains multiple certificates.");

      X509Certificate2                ioriginal;

      ioriginal                     = icollection[0];

      return ioriginal;
    }

    object LoadBinary(byte[] binary, SecurityLoadParameters parameters)
    {
      object                          iresult;

      try
      {
        BERNode                       ioutersequence;
        BERNode                       ialgid;
        BERNode                       ibitstring;
        ObjectIdentifier              ialgorithmid;

        // Expects SEQUENCE { SEQUENCE { algorithm OID, ... }, BIT STRING }, the standard public
        // key structure. Each DecodeCheck throws on a mismatch.
        ioutersequence= BERNode.Parse(binary);

        DecodeCheck((GenericTag)ioutersequence.Tag == (GenericTag)UniversalTags.SEQUENCE);
        DecodeCheck(2 == ioutersequence.Nodes.Count);

        ialgid        = ioutersequence.Nodes[0];
        ibitstring    = ioutersequence.Nodes[1];

        DecodeCheck((GenericTag)ialgid.Tag == (GenericTag)UniversalTags.SEQUENCE);
        DecodeCheck(0 < ialgid.Nodes.Count);

        ialgorithmid  = ialgid.Nodes[0].GetObjectIdentifier();

        DecodeCheck((GenericTag)ibitstring.Tag == (GenericTag)UniversalTags.BIT_STRING);

        // Only the RSA algorithm identifier is decoded; the bit string holds the encoded RSA
        // public parameters.
        if (ialgorithmid == CubeNetSecurityConverter.id_RSA)
          iresult     = DecodePublicKey(ibitstring.GetBitString());
        else throw new NotSupportedException("E4056-06: algorithm "+ ialgorithmid+ " was not supported.");
      }
      catch (Exception x)
      {
        // Logs the error with a hex dump of the input, then rethrows the same exception with its
        // original stack trace.
        Warning(true, "W5082-22: public key decoding error:", x, HexDump.Convert(binary, 16));

        throw x.PreserveStackTrace();
      }

      return iresult;
    }

  }

}
