/*
 * Wraps a certificate chain as a credential, with element 0 as the end certificate. Derived values
 * such as the user name, the identifiers and the self-signed status are computed on first use
 * through Lazy fields and then reused. Key export and import go through CMS enveloped data
 * addressed to the end certificate, and the decrypted key material is handed to the
 * PfxProtectionService for loading. Transfer export re-packs the chain as PKCS#12 under a password
 * the caller gives. A lock-guarded dictionary holds free-form attributes beside a replaceable
 * parameters object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.IO;
using System.Runtime.Remoting.Contexts;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading.Tasks;

using DORLERIA.Exceptions;
using DORLERIA.Security.Data;
using DORLERIA.Diagnostics;
using DORLERIA.Security.Abstract;
using DORLERIA.Validation;

using Common;
using Common.Logging;
using Common.X509;

using Security.Context;
using Security.Interfaces;
using Security.Interfaces.Passwords;
using Security.P4363;
using Security.P4363.Serialization;

using Serialization.BER;

namespace DORLERIA.Security
{
    [ObjectDebugCompact]
    public class PfxSecurityCredential : MarshalByRefObject, ISecurityContext, IServiceProvider, ICredential
    {
        /// <summary>
        /// The chain the caller supplied, never null or empty after construction; element 0 is
        /// treated as the end certificate everywhere, so callers must put the leaf first.
        /// </summary>
        private readonly X509Certificate2[] _givenchain;
        /// <summary>
        /// Each Lazy runs its Validate* factory once, on first read, and caches the result; the
        /// default Lazy mode also caches a thrown exception, so a failing factory fails the same
        /// way on every read.
        /// </summary>
        private readonly Lazy<string> _username;
        private readonly Lazy<X509Certificate2Collection> _allcertificates;
        private readonly Lazy<UserNameInfo> _nameinfo;
        private readonly Lazy<bool> _istrustedname;
        private readonly Lazy<bool> _isselfsigned;
        private readonly Lazy<string> _certid;
        /// <summary>
        /// Not readonly: SetAttribute("parameters", ...) replaces it, which changes Parameters and
        /// FileName but not Password, which the constructor captured once.
        /// </summary>
        private ICredentialParameters _credpar;
        /// <summary>
        /// Free-form attributes, guarded by locking on the dictionary itself; keys must pass
        /// NameValidation.ValidateDashedString.
        /// </summary>
        private readonly Dictionary<string, object> _attributes;
        private readonly Lazy<string> _keyid;

        internal X509Certificate2Collection AllCertificates => _allcertificates.Value;
        protected X509Certificate2[] Chain => _givenchain;
        public string CertificateIdentifier => _certid.Value;
        public string CommonName => NameInfo.BaseName;
        public string DeviceProtectionMethod => "password";
        public X509Certificate2 EndCertificate => Chain[0];
        public string FileName => Parameters.FileName;
        /// <summary>
        /// False when the constructor got no parameters, or parameters without a password.
        /// </summary>
        public bool HasPassword => null != Password;
        public bool HasPrivateKey => EndCertificate.HasPrivateKey;
        protected int ID { get; }
        public bool IsExportable => true;
        public bool IsSelfSigned => _isselfsigned.Value;
        public bool IsTrustedName => _istrustedname.Value;
        public string KeyIdentifier => _keyid.Value;
        private UserNameInfo NameInfo => _nameinfo.Value;
        public ICredentialParameters Parameters => _credpar;
        protected IPasswordHandle Password { get; }
        protected PfxProtectionService Service { get; }
        public string UserName => _username.Value;

        internal PfxSecurityCredential(PfxProtectionService service, X509Certificate2[] certcol,
            ICredentialParameters parameters = null)
        {
            // The chain is checked before the service, so a null or empty chain is reported even
            // when service is also null.
            _givenchain = ValidateArgumentCertificates(certcol);
            _credpar = parameters;
            // The allocated ID only feeds ToString, which prefixes every log header.
            ID = ObjectIDFactory.Allocate();
            Service = service ?? throw new ArgumentNullException(nameof(service));
            Password = parameters?.Password;

            _attributes = new Dictionary<string, object>();
            // None of these factories run here; ValidateUserName later reads IsTrustedName and
            // NameInfo, so the first read of UserName pulls in both.
            _username = new Lazy<string>(ValidateUserName);
            _allcertificates = new Lazy<X509Certificate2Collection>(ValidateAllCertificates);
            _istrustedname = new Lazy<bool>(ValidateIsTrustedName);
            _isselfsigned = new Lazy<bool>(ValidateIsSelfSigned);
            _certid = new Lazy<string>(ValidateCertificateIdentifier);
            _nameinfo = new Lazy<UserNameInfo>(ValidateNameInfo);
            _keyid = new Lazy<string>(ValidateKeyIdentifier);
        }

        /// <summary>
        /// Verbose tracing is switched per type through ClassTrace and is checked on every call,
        /// not cached.
        /// </summary>
        protected virtual bool ShowVerbose => ClassTrace.IsTraceEnabled(typeof(PfxSecurityCredential));
        protected bool ShowValidation => ShowVerbose;

        /// <summary>
        /// For ID 7 this yields "PfxSecurityCredential(7)", or the subclass name; the log helpers
        /// pad it left-aligned to 30 characters in the header.
        /// </summary>
        public override string ToString() => $"{GetType().Name}({ID.ToString()})";
        /// <summary>
        /// The log helpers build and submit an entry only when condition holds; the caller has
        /// already evaluated the message and data arguments either way.
        /// </summary>
        protected void Trace(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                Log.Create(LogSeverity.Trace)
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
            }
        }
        protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            if (condition)
            {
                Log.Create(severity)
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
            }
        }
        protected void Warning(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                Log.Create(LogSeverity.Warning)
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
            }
        }
        /// <summary>
        /// Throws ApplicationException when condition is false, with a generic message when none is
        /// given.
        /// </summary>
        protected void Check(bool condition, string message = null)
        {
            if (!condition)
            {
                throw new ApplicationException(message ?? "M4279-03: PFX security check error.");
            }
        }
        private X509Certificate2[] ValidateArgumentCertificates(X509Certificate2[] certcol)
        {
            if (certcol == null)
            {
                throw new ArgumentNullException(nameof(certcol));
            }
            if (0 == certcol.Length)
            {
                throw new ArgumentException("E4706-07: certificate required.");
            }
            return certcol;
        }
        private UserNameInfo ValidateNameInfo()
        {
            // Name parsing depends only on the end certificate, never on intermediates.
            string temp = EndCertificate.ExtractUserName();
            UserNameInfo info = UserNameValidator.ParseUserName(temp, false);
            return info;
        }
        private string ValidateUserName()
        {
            string username;
            // A CA-issued end certificate yields the bare base name, e.g. "alice"; a self-signed
            // one yields the base name plus "/" and the Base32 key identifier, e.g. "alice/<key
            // id>", so equal names on different keys give different user names.
            if (IsTrustedName)
            {
                username = NameInfo.BaseName;
            }
            else
            {
                username = NameInfo.BaseName + "/" + EndCertificate.GetDORLERIAKeyIdentifier().ToBase32();
            }
            Trace(
                ShowVerbose,
                $"M4279-07: PFX security derived username {username.Quote()}.");
            return username;
        }
        private bool ValidateIsTrustedName()
        {
            // Trusted means only that the end certificate is not self-signed; no chain validation
            // happens here.
            return !EndCertificate.IsSelfSigned();
        }
        private bool ValidateIsSelfSigned()
        {
            // Both conditions are needed: a self-signed leaf that comes with extra certificates
            // returns false here, while IsTrustedName is still false for it.
            if ((1 == _givenchain.Length) && _givenchain[0].IsSelfSigned())
            {
                return true;
            }
            return false;
        }
        private X509Certificate2Collection ValidateAllCertificates()
        {
            // Built once and cached, so GetCertificate("x509") hands out the same collection
            // instance each time, and a change one caller makes to it is seen by later callers.
            return new X509Certificate2Collection(Chain);
        }
        private string ValidateCertificateIdentifier()
        {
            // GetCertHashString returns the SHA-1 thumbprint as uppercase hex; lowering it gives a
            // 40-character lowercase identifier.
            return EndCertificate.GetCertHashString().ToLower();
        }
        private string ValidateKeyIdentifier()
        {
            return EndCertificate.GetDORLERIAKeyIdentifier().ToBase32();
        }
        /// <summary>
        /// Only handles whose export component yields ProtectionKeyMaterial can be exported;
        /// anything else throws NotSupportedException. The serialized material is wrapped in CMS
        /// EnvelopedData encrypted for the end certificate, so ImportEncryptionKey needs that
        /// certificate's private key to recover it.
        /// </summary>
        public byte[] ExportEncryptionKey(IDatabaseKeyHandle argument)
        {
            byte[] result;
            if (argument is IDatabaseKeyHandleExport exportKeyComponent && exportKeyComponent.GetKeyMaterial() is ProtectionKeyMaterial keymaterial)
            {
                byte[] serializedkeydatabytes = ProtectionKeySerializer.SerializeKeyMaterial(keymaterial);
                ContentInfo content = new ContentInfo(serializedkeydatabytes);
                // The recipient is named by subject key identifier rather than by issuer and
                // serial number.
                CmsRecipient controller = new CmsRecipient(
                    SubjectIdentifierType.SubjectKeyIdentifier,
                    EndCertificate);
                EnvelopedCms envelopedkeycontainer = new EnvelopedCms(content);
                envelopedkeycontainer.Encrypt(controller);
                result = envelopedkeycontainer.Encode();
                // The hex dump and the BER parse are computed before Trace tests ShowVerbose, so
                // they run on every export.
                Trace(
                    ShowVerbose,
                    "M4281-08: PFX @ExportEncryptionKey",
                    HexDump.Convert(result, 16), 
                    BERExtensions.ToPrettyString(BERNode.Parse(result)));
            }
            else
            {
                throw new NotSupportedException(
                    $"E4249-10: [{argument}] did not support extraction.");
            }
            return result;
        }
        /// <summary>
        /// Reverses ExportEncryptionKey: it decodes the CMS envelope, decrypts it with the end
        /// certificate, deserializes the ProtectionKeyMaterial and asks Service to load its
        /// encryption key. If Decode or Decrypt throws, for example without the private key,
        /// nothing is loaded.
        /// </summary>
        public IDatabaseKeyHandle ImportEncryptionKey(byte[] argument)
        {
            IDatabaseKeyHandle handle;

            // Passed as the extra store that Decrypt searches for a certificate matching the
            // envelope's recipient.
            X509Certificate2Collection recipient = new X509Certificate2Collection(EndCertificate);
            EnvelopedCms containedkeyenvelope = new EnvelopedCms();
            containedkeyenvelope.Decode(argument);
            containedkeyenvelope.Decrypt(recipient);
            ProtectionKeyMaterial material = ProtectionKeySerializer.DeserializeKeyMaterial(containedkeyenvelope.ContentInfo.Content);
            handle = Service.LoadKey(material.EncryptionKey);
            Trace(
                ShowVerbose,
                $"M4281-09: PFX extracted CMS protection key ({handle.Checksum}).");
            return handle;
        }
        /// <summary>
        /// Answers with this object for any type it can be assigned to, such as ICredential or
        /// object, with the protection service for IAONProtectionService, and with null otherwise;
        /// the self check runs first.
        /// </summary>
        object IServiceProvider.GetService(Type stype)
        {
            object result;
            if (stype.IsAssignableFrom(GetType()))
            {
                result = this;
            }
            else if (stype == typeof(IAONProtectionService))
            {
                result = Service;
            }
            else
            {
                result = null;
            }
            return result;
        }
        /// <summary>
        /// Runs synchronously and returns a completed task. Null parameters fail Check with the
        /// generic message, and a certificate without a private key fails before the password is
        /// read.
        /// </summary>
        public Task<byte[]> ExportForTransfer(SecurityExportParameters parameters)
        {
            Check(null != parameters);
            Check(EndCertificate.HasPrivateKey, "E5142-13: private-key unavailable.");

            byte[] result;
            string password = ExtractPasswordText(parameters.Password);
            result = ExportToPkcs12(password);
            return Task.FromResult(result);
        }
        /// <summary>
        /// Only IPasswordKeyHandle arguments are accepted; a credential created without a password
        /// always answers false.
        /// </summary>
        public bool CheckPassword(IPasswordHandle givenpassword)
        {
            bool result = false;
            if (givenpassword is IPasswordKeyHandle gph)
            {
                result = null != Password && Password.ComparePassword(gph);
            }
            else
            {
                throw new NotSupportedException(
                    $"E4828-04: object [{givenpassword}] does not support [IPasswordKeyHandle].");
            }
            return result;
        }
        /// <summary>
        /// Only "x509" succeeds, returning the full chain; the private key is never handed out this
        /// way, and any other format throws.
        /// </summary>
        public object GetCertificate(string format)
        {
            object result;
            switch (format)
            {
                case "x509":
                    result = AllCertificates;
                    break;
                case "rsa-private-key":
                    throw new NotSupportedException("E5113-10: private access not supported.");
                default:
                    throw new NotSupportedException($"E4911-12: certificate format {format.Quote()} was not supported.");
            }
            return result;
        }
        /// <summary>
        /// The "parameters" key is reserved: it replaces the credential parameters and is never
        /// stored in the dictionary, so GetAttribute("parameters") returns null. Other keys must
        /// pass ValidateDashedString; a null value removes the key, and any other value adds or
        /// overwrites it.
        /// </summary>
        public void SetAttribute(string key, object value)
        {
            if (key == "parameters")
            {
                if (!(value is ICredentialParameters parameters))
                {
                    throw new ArgumentException("E5110-07: credential parameters required.");
                }
                _credpar = parameters;
            }
            else if (NameValidation.ValidateDashedString(key))
            {
                lock (_attributes)
                {
                    if (null == value)
                    {
                        _attributes.Remove(key);
                    }
                    else
                    {
                        _attributes[key] = value;
                    }
                }
            }
            else
            {
                throw new ArgumentException("E5001-20: attribute key malformed.");
            }
        }
        /// <summary>
        /// A missing key yields null, the same as a removed one.
        /// </summary>
        public object GetAttribute(string key)
        {
            object result;
            lock (_attributes)
            {
                _attributes.TryGetValue(key, out result);
            }
            return result;
        }
        internal byte[] ExportToPkcs12(string password)
        {
            byte[] result;
            // A chain that is not a lone self-signed certificate is exported whole; otherwise only
            // the end certificate is written, which is that same single certificate.
            if (!IsSelfSigned)
            {
                result = new X509Certificate2Collection(Chain).Export(X509ContentType.Pfx, password);
            }
            else
            {
                result = EndCertificate.Export(X509ContentType.Pfx, password);
            }
            return result;
        }
        /// <summary>
        /// Accepts a password handle, whose plain text must be obtainable, or a string used as
        /// given; null and any other type throw ArgumentException with distinct codes.
        /// </summary>
        private string ExtractPasswordText(object argument)
        {
            string result;
            if (argument is IPasswordHandle handle)
            {
                if (!handle.GetPlainText(out result))
                {
                    throw new ArgumentException("E4680-07: password unavailable.");
                }
            }
            else if (argument is string stringval)
            {
                result = stringval;
            }
            else if (null != argument)
            {
                throw new ArgumentException("E4680-05: password argument not supported.");
            }
            else
            {
                throw new ArgumentException("E4680-06: password argument required.");
            }
            return result;
        }
    }
}
