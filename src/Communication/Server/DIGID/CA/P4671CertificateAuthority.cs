/*
 * Runs a two-level certificate authority whose keys, certificates, serial numbers and CRLs live in
 * a database reached only through stored procedures. The subordinate CA key (the "dsca" container)
 * is loaded on first use, and its chain is built to a root. Per-domain authority certificates are
 * issued under that key when needed and then sign user certificates made from certificate
 * requests. Lazy fields cache the CA key, CA certificate, root, root id and service host name, and
 * each one resolves the values it needs through the others' properties. Every procedure returns
 * rows whose first column is a disposition code, and that code decides how the rest of the row is
 * read or whether the call throws.
 */
namespace Communication.Server.DIGID.CA
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Text.RegularExpressions;
    using Common;
    using Common.Data;
    using Communication.Server.DIGID.Abstract;
    using Communication.Server.DIGID.CA.Data;
    using Communication.Server.DIGID.Commands;
    using Communication.Server.DIGID.Diagnostics;
    using Exceptions;
    using Security.X509;
    using Serialization.BER;
    using DORLERIA.Security;
    using DORLERIA.Validation;
    using QUASADEX.Interfaces;
    using Security.Interfaces.Passwords;
    using Common.Statistics;

    /// <summary>
    /// Before any certificate, CRL or host name is read, GetConnection or Database must be set.
    /// Every lazy value ends up in ValidateCAKey or ValidateRootID, and both of those open the
    /// database.
    /// </summary>
    public class P4671CertificateAuthority : IP4671CertificateAuthority, IObjectWithDatabase
    {
        /// <summary>
        /// Only the constructor creates this cache, and InvalidateRoot does not replace it, so the
        /// initialization check and its debug log run once per instance.
        /// </summary>
        readonly Lazy<bool> _isinitialized;
        /// <summary>
        /// These caches use the default Lazy mode, so each factory runs at most once even when
        /// several threads read at the same time. A factory that throws has its exception cached
        /// and rethrown on every later read, until InvalidateRoot swaps in new Lazy instances.
        /// Dependencies: _cacert uses _cakey, _root uses _cacert, _rootid uses _root, and
        /// _servicehostname uses _cacert.
        /// </summary>
        Lazy<string> _servicehostname;
        Lazy<X509Certificate2> _cacert;
        Lazy<X509Certificate2> _cakey;
        Lazy<X509Certificate2> _root;
        Lazy<int> _rootid;

        private static readonly Regex DomainNameRule = new Regex(
            @"^[a-z0-9\-_]+(\.[a-z0-9\-_]+)*$", 
            RegexOptions.CultureInvariant);

        #region Database Handling

        /// <summary>
        /// The object's database interface
        /// </summary>
        public IDatabaseHandle Database { get; set; }

        /// <summary>
        /// When set, this takes precedence over Database in OpenDatabase. If it returns null,
        /// OpenDatabase falls back to Database.
        /// </summary>
        public Func<IDbConnection> GetConnection { get; set; }

        /// <summary>
        /// Gets a value indicating whether this CA instance is initialized.
        /// </summary>
        public bool IsInitialized => _isinitialized.Value;

        #endregion

        #region Class-Level Fields

        /// <summary>
        /// Serializes the database read of the CA key container with DomainRenew's
        /// schedule-and-reissue sequence.
        /// </summary>
        private readonly object _syncroot = new object();


        #endregion

        #region Cert Cache Properties

        /// <summary>
        /// Gets the CA's certificate PLUS the CA's private key.
        /// </summary>
        X509Certificate2 CAKey => _cakey.Value;

        /// <summary>
        /// Returns the DIGID CA certificate with no private key.
        /// </summary>
        public X509Certificate2 CACertificate => _cacert.Value;

        /// <summary>
        /// Gets the root certificate.
        /// </summary>
        public X509Certificate2 RootCertificate => _root.Value;

        /// <summary>
        /// Row id that DIGID_P_CertificateRegister returns for the root certificate. It is the
        /// signer id for root CRLs in GetCRL and SetCRL.
        /// </summary>
        int RootCertificateID => _rootid.Value;

        /// <summary>
        /// Gets the services host name.
        /// </summary>
        string ServicesHostName => _servicehostname.Value;

        #endregion

        #region Log Management

        /// <summary>
        /// Returns 'P4671CertificateAuthority'
        /// </summary>
        public override string ToString() => GetType().Name;

        /// <summary>
        /// Returns true when verbose tracing is enabled.
        /// </summary>
        bool Verbose => ClassTrace.IsTraceEnabled(typeof(CertificateAuthorityVerboseTraceFlag));

        /// <summary>
        /// Returns true when SQL-verbose tracing is enabled.
        /// </summary>
        bool ShowSQL => ClassTrace.IsTraceEnabled(typeof(CertificateAuthoritySQLTraceFlag));

        /// <summary>
        /// Prepares a warning message
        /// </summary>
        protected void Warning(bool condition, string message, params object[] data)
        {
            Trace(condition, LogSeverity.Warning, message, data);
        }

        /// <summary>
        /// Prepares a SQL diagnostic trace event.
        /// </summary>
        void TraceSQL(DbCommandContext db, string suffix = null)
        {
            // The trace flag is checked on each call, so turning SQL tracing on or off takes
            // effect without a new instance.
            if (ShowSQL)
            {
                // The suffix is preceded by a space only when one is given. A null suffix gives a
                // header ending in "[command text]:", and "dsca-get" gives "[command text]
                // dsca-get:".
                Log.Create(LogSeverity.Trace + 10)
                    .WithHeader($"M4673-03: SQL procedure [{db.Command.CommandText}]{(suffix == null ? null : " " + suffix)}:")
                    .WithData(db.ToDebugString())
                    .Submit();
            }
        }

        /// <summary>
        /// Prepares a trace message
        /// </summary>
        protected void Trace(bool condition, string message, params object[] data)
        {
            Trace(condition, LogSeverity.Trace, message, data);
        }

        /// <summary>
        /// Traces information to the log.
        /// </summary>
        protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            if (condition)
            {
                // The header left-aligns ToString in 30 characters. "P4671CertificateAuthority"
                // has 25 characters, so five spaces follow it before the message.
                Log
                    .Create(severity)
                    .WithHeader($"[{this,-30}] {message}")
                    .WithData(data)
                    .Submit();
            }
        }

        /// <summary>
        /// Emits a certificate authority check
        /// </summary>
        private void Check(bool condition, string message = null)
        {
            // Callers that give no message get this generic text. It is used for both the logged
            // warning and the exception.
            message = message ?? "E4676-06: certificate authority check failed.";
            if (!condition)
            {
                Log.CreateWarning()
                    .WithHeader(message)
                    .WithStackTrace()
                    .Submit();
                // The warning with its stack trace is submitted before this throw, so each failed
                // check is logged once here even if a caller catches the exception.
                throw new ApplicationException(message);
            }
        }

        /// <summary>
        /// Returns a CA implementation detail.
        /// </summary>
        private object ToDebugInfo(X509Certificate2 result)
        {
            // Gathers the identifying fields of a certificate into an anonymous object for verbose
            // trace output. Whether a private key is present appears as a flag, never as key
            // material.
            return new
            {
                thumbprint = result.Thumbprint,
                issuer = result.Issuer,
                serial = result.SerialNumber,
                subject = result.Subject,
                pkey = result.PublicKey,
                pvtk = result.HasPrivateKey,
                skid = result.GetSubjectKeyIdentifier().ToHex(),
                kid = result.GetKeyIdentifier(),
            };
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Only the Lazy wrappers are created here, so constructing an instance touches neither the
        /// database nor any certificate. Loading begins with the first read of a cached property or
        /// with Initialize.
        /// </summary>
        public P4671CertificateAuthority()
        {
            // Created here rather than in InvalidateRoot, so resetting the certificate caches does
            // not repeat initialization.
            _isinitialized = new Lazy<bool>(ValidateIsInitialized);
            InvalidateRoot();
        }

        /// <summary>
        /// Invalidates the root certificate (where applicable).
        /// </summary>
        void InvalidateRoot()
        {
            // Each field gets a new Lazy, so the next read reloads from the database. The
            // assignment order does not matter, because each factory looks up its dependencies
            // through properties only when it runs.
            _cakey = new Lazy<X509Certificate2>(ValidateCAKey);
            _cacert = new Lazy<X509Certificate2>(ValidateCACertificate);
            _root = new Lazy<X509Certificate2>(ValidateRootCertificate);
            _servicehostname = new System.Lazy<string>(ValidateServiceHostName);
            _rootid = new Lazy<int>(ValidateRootID);
        }
        /// <summary>
        /// Validates the CA's private key from the digid database
        /// </summary>
        private X509Certificate2 ValidateCAKey()
        {
            DbCommandContext db;
            IDataReader reader;
            P4671CertificateAuthority.KeyContainer root = null;

            // The lock covers only the database read. The Check, the password decryption and the
            // opening of the PFX happen after the connection is disposed.
            lock (_syncroot)
            {
                using (db = OpenDatabase())
                {
                    // The "dsca-get" action asks the CA procedure for the subordinate CA's key
                    // container.
                    db.PrepareProcedure("DIGID_P_CertificateAuthority");
                    db.AddParameter("Action", "dsca-get");
                    TraceSQL(db, "dsca-get");
                    using (reader = db.Command.ExecuteReader())
                    {
                        // Only the first row is examined, and any further rows are ignored.
                        if (reader.Read())
                        {
                            var disposition = reader.ReadInt32(0);
                            switch (disposition)
                            {
                                // Disposition 2 carries a key container in columns 1 to 5, which
                                // ContainerLoad reads.
                                case 2:
                                    root = ContainerLoad(reader);
                                    break;
                                default:
                                    // For any other disposition, root stays null, so the Check
                                    // below throws "E5049-08" once this is logged.
                                    Warning(true, "W4680-03: record " + disposition + " unused.");
                                    break;
                            }
                        }
                    }
                }
            }

            Check(root != null, "E5049-08: DIGID CA key container unavailable.");
            // ContainerOpen decrypts the stored password and opens the PFX with an exportable key.
            // That is what later lets CAExportKey export it again.
            var retval = ContainerOpen(root);
            Trace(Verbose, "M4677-07: DIGID using authority certificate " + retval.Subject.Quote() + " (" + retval.GetCertHashString() + "):", ToDebugInfo(retval).ToDebugString());
            return retval;
        }
        /// <summary>
        /// Validates the CA's certificate.
        /// </summary>
        X509Certificate2 ValidateCACertificate()
        {
            // A certificate rebuilt from RawData carries no private key, so CACertificate can be
            // handed out without exposing the CA key that CAKey holds.
            return new X509Certificate2(CAKey.RawData);
        }

        /// <summary>
        /// Validates the root certificate.
        /// </summary>
        X509Certificate2 ValidateRootCertificate()
        {
            // Revocation checking is off, so building the chain makes no CRL or OCSP requests.
            // X509Chain still has to find the issuer certificate itself, for example in a
            // certificate store.
            var chainpolicy = new X509ChainPolicy();
            chainpolicy.RevocationMode = X509RevocationMode.NoCheck;
            var chain = new X509Chain();
            chain.ChainPolicy = chainpolicy;
            // If chain building fails, the chain status is logged before the exception, so the
            // reason survives even though the exception text only names the subject.
            if (!chain.Build(CACertificate))
            {
                Warning(true, "E5046-08: CA certificate chain invalid:", chain.ToDebugString());
                throw new ApplicationException("E5046-08: certificate " + CACertificate.Subject.Quote() + " chain validation error.");
            }
            // Exactly two elements are accepted: the CA certificate at index 0 and the certificate
            // that issued it at index 1. A self-signed CA certificate gives a chain of one and is
            // rejected. A CA under an intermediate gives three and is also rejected.
            if (!(2 == chain.ChainElements.Count))
            {
                throw new ApplicationException("E5046-08: certificate " + CACertificate.Subject.Quote() + " chain length mismatch.");
            }
            // With exactly two elements, index 1 is the top of the chain, and that certificate
            // becomes RootCertificate.
            var retval = chain.ChainElements[1].Certificate;
            Trace(Verbose, "M5046-08: DIGID certificate ROOT found " + retval.Subject.Quote() + ".");
            return retval;
        }

        /// <summary>
        /// Validates the root certificate's id in the certificate table.
        /// </summary>
        private int ValidateRootID()
        {
            int retval;
            var root = RootCertificate;
            using (var db = OpenDatabase())
            {
                // Registers the root by its SHA-1 hash, raw bytes and subject key identifier.
                // SelectResult 1 makes the procedure return the row id as a scalar.
                db.PrepareProcedure("DIGID_P_CertificateRegister");
                db.AddParameter("CertificateHash", root.RawData.ToSHA1());
                db.AddParameter("CertificateData", root.RawData);
                db.AddParameter("SubjectKeyIdentifier", root.GetSubjectKeyIdentifier());
                db.AddParameter("SelectResult", 1);
                // The cast expects an int scalar. A null or DBNull result, or one of another type,
                // makes the cast throw, and Lazy caches that exception in _rootid.
                retval = (int)db.Command.ExecuteScalar();
            }
            return retval;
        }

        /// <summary>
        /// Validates that the authority is initialized.
        /// </summary>
        private bool ValidateIsInitialized()
        {
            // Reading CAKey and RootCertificate forces the whole load: the container read,
            // password decryption and chain building. Any failure leaves IsInitialized rethrowing
            // that exception.
            var cakey = CAKey;
            var root = RootCertificate;
            P4671KeyContainerProtection.Initialize();
            var chain = new X509Certificate2Collection();
            chain.Add(cakey);
            chain.Add(root);
            // Building this log entry reads RootCertificateID, so initialization also registers
            // the root in the certificate table.
            Log.CreateDebug()
                .WithHeader("M5039-22: DIGID certificate authority " + chain.ToShortDebugString() + " initialized:")
                .WithData(chain.ToDebugString())
                .WithData(cakey.ToString())
                .WithFormattedData(new
                {
                    subject = root.Subject,
                    thumbprint = root.GetCertHashString(),
                    subjectkeyid = root.GetSubjectKeyIdentifier().ToHex(),
                    root_id = RootCertificateID,
                    cakey_thumbprint = cakey.GetCertHashString(),
                    cakey_subjectkeyid = cakey.GetSubjectKeyIdentifier().ToHex(),
                })
                .Submit();
            // The result is true only because every failure above surfaces as an exception.
            // IsInitialized never yields false.
            return true;
        }

        /// <summary>
        /// Takes the service host name from the CA certificate's first AIA location. Uri.Host drops
        /// the scheme, port and path, so an AIA URL with a port still yields only the host.
        /// </summary>
        private string ValidateServiceHostName()
        {
            Uri aiauri;
            string retval = null;
            var aia = CACertificate.GetAIALocations().FirstOrDefault();
            if (aia != null)
            {
                // The Uri constructor throws UriFormatException when the AIA entry is not an
                // absolute URI.
                aiauri = new Uri(aia);
                retval = aiauri.Host;
            }
            else
            {
                throw new NotSupportedException("E5142-17: DIGID domain service CA has no AIA configured.");
            }
            return retval;
        }

        #endregion

        #region Certificate Authority Actions

        IDatabaseHandle IObjectWithDatabase.GetDatabase() => Database;

        /// <summary>
        /// Gets a value that controls where key containers and passwords are stored.
        /// </summary>
        public string TokenDirectory
        {
            // TokenDirectory is forwarded to a static member of P4671KeyContainerProtection, so
            // setting it through any instance changes it for all of them.
            get => P4671KeyContainerProtection.TokenDirectory;
            set => P4671KeyContainerProtection.TokenDirectory = value;
        }

        /// <summary>
        /// Initializes the P4671 certificate authority.
        /// </summary>
        public void Initialize()
        {
            // The value is discarded. Reading IsInitialized runs ValidateIsInitialized once and
            // lets any load failure escape from this call.
            var checkinit = IsInitialized;
        }

        /// <summary>
        /// Gets a certificate for a given purpose
        /// </summary>
        public X509Certificate2 GetCertificate(Abstract.CertificatePurpose purpose, string domainname, bool wantkey = false, bool nothrow = false)
        {
            X509Certificate2 retval;
            // Root returns the root certificate. DSCA returns either the key-bearing CAKey or the
            // public CACertificate, depending on wantkey. Any other purpose throws
            // NotSupportedException.
            switch(purpose)
            {
                case CertificatePurpose.Root:
                    retval = RootCertificate;
                    break;
                case CertificatePurpose.DSCA:
                    retval = wantkey ? CAKey : CACertificate;
                    break;
                default:
                    throw new NotSupportedException("E5043-15: purpose not supported.");
            }
            return retval;
        }

        /// <summary>
        /// Gets the CRL for the root authority or the DSCA.
        /// </summary>
        public byte[] GetCRL(string domainname)
        {
            int certid;
            byte[] retval = null;
            // The comparison is ordinal and case-sensitive. Only "root" reaches the database, and
            // "dsca", "Root" and any other value throw.
            if ("root" == domainname)
            {
                certid = RootCertificateID;
            }
            else if ("dsca" == domainname)
            {
                throw new NotSupportedException();
            }
            else
            {
                throw new NotSupportedException();
            }
            using (var db = OpenDatabase())
            {
                db.PrepareProcedure("DIGID_P_CRLRead");
                db.AddParameter("SignerID", certid);
                using (var reader = db.Command.ExecuteReader())
                {
                    // Rows are scanned until the first one with disposition 1. Its column 1 holds
                    // the CRL bytes, and any rows after it are not read.
                    while (reader.Read())
                    {
                        if (1 == reader.ReadInt32(0))
                        {
                            retval = reader.ReadBinary(1);
                            break;
                        }
                    }
                }
            }
            // When the procedure returns no disposition-1 row, retval stays null and Check throws
            // ApplicationException.
            Check(retval != null, "E5047-14: CLR information was not found for domain " + domainname.Quote() + ".");
            return retval;
        }

        /// <summary>
        /// Updates a CRL for the root authority or the DSCA.
        /// </summary>
        public void SetCRL(string domainname, byte[] crlbytes)
        {
            // ParseCRLInfo throws before any database work when the CRL has no extensions block.
            var crlinfo = ParseCRLInfo(crlbytes);
            using (var db = OpenDatabase())
            {
                CertInfo issuercert;
                // A CRL whose authority key identifier equals the root's subject key identifier is
                // stored under RootCertificateID without a database lookup. Any other CRL is
                // matched to a registered CRL-signer certificate by issuer name hash and key
                // identifier.
                if (IsRootSubjectKeyIdentifier(crlinfo.AuthorityKeyIdentifier))
                {
                    issuercert = new CertInfo();
                    issuercert.CertificateID = RootCertificateID;
                }
                else
                {
                    // The name hash is SHA-1 over the issuer node's outer encoding, meaning the
                    // full DER of the CRL's issuer Name.
                    issuercert = CertificateSelectID(db, crlinfo.Issuer.GetOuterBytes().ToSHA1(), crlinfo.AuthorityKeyIdentifier);
                    if (issuercert == null)
                    {
                        throw new System.ArgumentException("E5047-10: signer certificate not found.");
                    }
                }
                // The same command context runs the import after the signer lookup, so both steps
                // use one connection.
                db.PrepareProcedure("DIGID_P_CRLImport");
                db.AddParameter("DomainName", domainname);
                db.AddParameter("SignerID", issuercert.CertificateID);
                db.AddParameter("CRLNumber", crlinfo.CRLNumber);
                db.AddParameter("CRLHashSHA1", crlinfo.CRLHashSHA1);
                db.AddParameter("CRLBytes", crlinfo.CRLBytes);
                db.Command.ExecuteNonQuery();
            }
        }

        bool IsRootSubjectKeyIdentifier(byte[] authorityKeyIdentifier)
        {
            // Byte-wise comparison, where 0 means the two identifiers are identical.
            return ByteArrayComparer.CompareS(authorityKeyIdentifier, RootCertificate.GetSubjectKeyIdentifier()) == 0;
        }

        /// <summary>
        /// Looks up a certificate registered for the "crl-signer" purpose by issuer name hash and
        /// issuer key identifier. All result sets are walked, and each disposition-1 row overwrites
        /// the previous one, so the last match wins. When there is no match, the result is null.
        /// </summary>
        CertInfo CertificateSelectID(DbCommandContext db, byte[] issuernamehash, byte[] issuerkeyid)
        {
            IDataReader reader;
            CertInfo retval = null;
            db.PrepareProcedure("DIGID_P_CertificateSelect");
            db.AddParameter("Purpose", "crl-signer");
            db.AddParameter("IssuerNameHashSHA1", issuernamehash);
            db.AddParameter("IssuerKeyHashSHA1", issuerkeyid);
            using (reader = db.Command.ExecuteReader())
            {
                do
                {
                    while (reader.Read())
                    {
                        var disposition = reader.ReadInt32(0);
                        switch (disposition)
                        {
                            case 1:
                                retval = new CertInfo();
                                retval.DomainName = reader.ReadString(1);
                                retval.CertificateID = reader.ReadInt32(2);
                                break;
                        }
                    }
                }
                while (reader.NextResult());
            }
            return retval;
        }

        /// <summary>
        /// Returns the certificate authority for one of the subbordinate service domains.
        /// </summary>
        public byte[] GetAuthorityCertificate(string domainname, bool createif = false, bool nothrow = false)
        {
            // The null-conditional operator matters only with nothrow set. A missing domain
            // authority then yields null instead of FileNotFoundException. Because createif can be
            // true, this call may also issue a new domain authority.
            return GetDomainAuthority(domainname, createif, nothrow, true)?.RawData;
        }

        /// <summary>
        /// Issues a certificate corresponding with a PKCS#10 request.
        /// </summary>
        /// <param name="request">The certificate request to be issued.</param>
        public byte[] CertificateRequest(CertificateRequestParameters request)
        {
            byte[] retval;
            CertificateRequest generator;
            X509Certificate2 cacert;
            X509Certificate2 outcert;
            X509Certificate2Collection collection;
            // The host object works out the domain, key data, validity window and serial number
            // from the request. It receives the services host name, so reading ServicesHostName
            // here loads the CA key first.
            var host = new P4671CertificateRequestHost(request, ServicesHostName);
            // With createif true, a domain without an authority gets one issued here. A domain
            // whose record carries the renewal flag gets a fresh one before the user certificate
            // is signed.
            cacert = GetDomainAuthority(host.DomainName, true, false, true);
            // IssuePrepare must run before Create. It reserves the serial number and records the
            // pending issuance, and it rejects the request (for example on an access-token error)
            // before anything is signed.
            host.IssuerInfo = IssuePrepare(host, cacert);
            generator = host.Request;
            generator.CertificateExtensions.Add(CertificateExtensionFactory.CreateAuthorityKeyIdentifier(cacert, false));
            // CertificateRequest.Create signs with the domain authority's private key. The
            // returned certificate holds only the public key from the request.
            outcert = generator.Create(cacert, host.NotBefore, host.NotAfter, host.SerialNumber);
            // The issued certificate is recorded in a transaction. If that capture throws, the
            // signed certificate is never returned to the caller.
            IssueComplete(host, outcert, cacert);
            // Order of the PKCS#7 bundle: user certificate, domain authority, subordinate CA,
            // root.
            collection = ExportPkcs7Certificates(outcert, cacert, CACertificate, RootCertificate);
            retval = collection.ExportPkcs7();
            Trace(true, "M4680-25: DIGID user certificate " + outcert.Subject.Quote() + " created:", collection.ToDebugString());
            return retval;
        }

        /// <summary>
        /// Requests the status of a certificate or lists the status and serial number of
        /// certificates from the same issuer.
        /// </summary>
        public CertificateStatusInfo CertificateStatus(CertificateStatusParameters query)
        {
            DbCommandContext db;
            // If the procedure returns no disposition-1 row, the caller gets a
            // CertificateStatusInfo with every field at its default.
            var retval = new CertificateStatusInfo();
            using (db = OpenDatabase())
            {
                db.PrepareProcedure("DIGID_P_CertificateStatus");
                db.AddParameter("IssuerNameEncoded", query.IssuerNameEncoded);
                db.AddParameter("IssuerNameHashSHA1", query.IssuerNameHashSHA1);
                db.AddParameter("IssuerKeyHashSHA1", query.IssuerKeyHashSHA1);
                db.AddParameter("SerialNumber", query.SerialNumber);
                using (var reader = db.Command.ExecuteReader())
                {
                    do
                    {
                        while (reader.Read())
                        {
                            int disp;
                            switch (disp = reader.GetInt32(0))
                            {
                                case 1:     // R-STATUS: good, revoked (time, reason) or unknown
                                    retval.Status = reader.ReadString(1);
                                    // The status text must exactly match the name of a
                                    // CertificateStatusCode member, or Enum.Parse throws
                                    // ArgumentException. The comparison is case-sensitive.
                                    retval.Code = (CertificateStatusCode)Enum.Parse(typeof(CertificateStatusCode), retval.Status);
                                    // Both reads pass true, so a null revocation time or reason is
                                    // accepted. Certificates that are not revoked come back
                                    // without them.
                                    retval.RevocationTime = reader.ReadDateTime(2, true);
                                    retval.RevocationReason = reader.ReadInt32(3, true);
                                    break;
                                default:    // others
                                    Warning(true, "W5035-08: DIGID certificate status record " + disp + " was not used.");
                                    break;
                            }
                        }
                    } while (reader.NextResult());
                }
            }
            return retval;
        }

        /// <summary>
        /// Selects the certificate(s) of a specific purpose from the active installation.
        /// The DIGID service has one subordinate certificate authority (DSCA) and zero or more domains
        /// each of which has a domain authority.
        /// </summary>
        /// <returns>A collection of X509 Certificates (at least one) with the selected purpose.</returns>
        public X509Certificate2Collection CertificateSelect(string purpose, CertificateStatusParameters query)
        {
            IDataReader reader;
            DbCommandContext db;
            string domainname = null;
            X509Certificate2Collection found = null;
            StringBuilder remarks = new StringBuilder();
            // The issuer key hash is kept in a local so that the same value is both sent to the
            // procedure and reported in the trace.
            byte[] selectIssuerKeyHashSHA1 = query.IssuerKeyHashSHA1;
            var error = false;

            using (db = OpenDatabase())
            {
                db.PrepareProcedure("DIGID_P_CertificateSelect");
                db.AddParameter("Purpose", purpose);
                db.AddParameter("IssuerNameHashSHA1", query.IssuerNameHashSHA1);
                db.AddParameter("IssuerKeyHashSHA1", selectIssuerKeyHashSHA1);
                using (reader = db.Command.ExecuteReader())
                {
                    do
                    {
                        while (reader.Read())
                        {
                            int disp;
                            switch (disp = reader.GetInt32(0))
                            {
                                case 1:
                                    // Each disposition-1 row overwrites domainname, so when
                                    // several result sets match, the last domain wins.
                                    domainname = reader.ReadString(1);
                                    break;
                                default:
                                    Warning(true, "W5043-01: result record " + reader.GetInt32(0) + " was not used.");
                                    break;
                            }
                        }
                    } while (reader.NextResult());
                }
            }
            if (domainname != null)
            {
                // nothrow is true and createif is false. A domain that has no authority stored
                // therefore falls through to the CA key instead of throwing or issuing one.
                var issuer = GetDomainAuthority(domainname, false, true, true);
                if (issuer != null)
                {
                    remarks.Append("M5043-02: using domain authority certificate " + issuer.Subject.Quote() + ".");
                    found = new X509Certificate2Collection(issuer);
                }
            }
            // This fallback returns the key-bearing CAKey. By the time found[0] is read, found
            // always holds exactly one certificate: either the domain authority or the CA key.
            if (found == null)
            {
                remarks.Append("M5043-03: DEPRECATED: using root authority certificate.");
                found = new X509Certificate2Collection(CAKey);
            }
            var detail = Verbose || error;
            var level = error ? LogSeverity.Warning : LogSeverity.Debug;
            var head = "M5042-08: DIGID select (" + purpose + ", " + selectIssuerKeyHashSHA1.ToHex() + ") -> " + found[0].Subject.Quote() + ":";
            object[] info = new object[]
            {
                "IssuerKeyHashSHA1: " + selectIssuerKeyHashSHA1?.ToHex(),
                "IssuerNameHashSHA1: " + query.IssuerNameHashSHA1?.ToHex(),
                "SerialNumber: " + query.SerialNumber?.ToHex(),
                found?.ToDebugString(),
                remarks,
            };
            Trace(detail, level, head, info);
            return found;
        }

        public void CAImportKey(object argument)
        {
            DbCommandContext db;
            var root = default(X509Certificate2);
            // The loop body runs at most once. It either accepts the argument as a certificate and
            // exits, or throws ArgumentException.
            while (root == null)
            {
                if (argument is X509Certificate2 certificate)
                {
                    root = certificate;
                    continue;
                }
                throw new ArgumentException("E5033-02: expected X.509 certificate.");
            }
            // A private key is required because the container stores a PFX with the key, and
            // CAKeyContainerWrite exports it with a new password.
            if (!root.HasPrivateKey)
            {
                throw new ArgumentException("E5033-03: private key required.");
            }
            using (db = OpenDatabase())
            {
                // Only the database row is written. This instance keeps the CAKey it has already
                // loaded until InvalidateRoot runs or a new instance loads the new container.
                CAKeyContainerWrite(db, root);
            }
        }

        public byte[] CAExportCertificate()
        {
            return CACertificate.RawData;
        }

        public byte[] CAExportKey(IPasswordHandle passwordhandle)
        {
            byte[] retval;
            // The handle's plain-text password becomes the PFX password. The export works only
            // because ContainerOpen loaded the key with X509KeyStorageFlags.Exportable.
            passwordhandle.GetPlainText(out string passstring);
            retval = CAKey.Export(X509ContentType.Pfx, passstring);
            return retval;
        }

        public byte[] CASign(object context, byte[] tbs, HashAlgorithmName hashalg)
        {
            // Signs the supplied bytes directly with the CA private key, using PKCS#1 padding and
            // the given hash algorithm.
            return CertificateMethods.SignPkcs1(CAKey, tbs, hashalg);
        }

        public CertificateRevocationList CARevocations()
        {
            var retval = new CertificateRevocationList();
            // The issuer name and key hash come from the CA's own certificate. They identify the
            // CA as the signer of the list.
            retval.IssuerName = CAKey.GetCertificateName(false).GetOuterBytes();
            retval.IssuerKeyHash = CAKey.GetSubjectKeyIdentifier();
            return retval;
        }

        public byte[] DomainExportKey(string domainname, IPasswordHandle passwordhandle)
        {
            byte[] retval;
            passwordhandle.GetPlainText(out string passstring);
            // createif and nothrow are false, so an unknown domain throws FileNotFoundException
            // and no authority is issued here.
            retval = GetDomainAuthority(domainname, false, false, true).Export(X509ContentType.Pfx, passstring);
            return retval;
        }

        public void DomainImportKey(string domainname, object argument)
        {
            throw new NotSupportedException("E5033-13: domain certificate import was not supported.");
        }

        public CertificateRevocationList DomainRevocations(string domainname)
        {
            DbCommandContext db;
            var cert = GetDomainAuthority(domainname, false, false, true);
            var retval = new CertificateRevocationList();
            // The issuer name and key hash are those of the domain authority certificate, because
            // that authority signs this domain's revocation list.
            retval.IssuerName = cert.GetCertificateName(false).GetOuterBytes();
            retval.IssuerKeyHash = cert.GetSubjectKeyIdentifier();
            retval.Revocations = new List<CertificateRevocation>();
            using (db = OpenDatabase())
            {
                db.PrepareProcedure("DIGID_P_CertificateRevocations");
                db.AddParameter("DomainName", domainname);
                using (var reader = db.Command.ExecuteReader())
                {
                    do
                    {
                        while (reader.Read())
                        {
                            switch (reader.GetInt32(0))
                            {
                                case 1:
                                    var revocation = new CertificateRevocation();
                                    // Each disposition-1 row adds one revocation, whose serial
                                    // number is read as a 32-bit integer and whose time may be
                                    // null.
                                    revocation.SerialNumber = reader.ReadInt32(1);
                                    revocation.RevocationTime = reader.ReadDateTime(2, true);
                                    retval.Revocations.Add(revocation);
                                    break;
                                // Disposition 2 only marks the end of the data. It is skipped, and
                                // reading continues through any further result sets.
                                case 2 /* end-of-data */:
                                    break;
                                default:
                                    Warning(true, "W5035-09: unexpected record ignored.");
                                    break;
                            }
                        }
                    } while (reader.NextResult());
                }
            }
            return retval;
        }

        public byte[] DomainSign(object context, string domainname, byte[] tbs, HashAlgorithmName hashalg)
        {
            byte[] retval;
            var cert = GetDomainAuthority(domainname, false, false, true);
            // The domain authority must hold an RSA private key, because the signature uses RSA
            // with PKCS#1 padding.
            using (var rsa = cert.GetRSAPrivateKey())
            {
                retval = rsa.SignData(tbs, hashalg, RSASignaturePadding.Pkcs1);
            }
            return retval;
        }

        public void DomainRenew(string domainname)
        {
            // The timestamp is taken before waiting on the lock, so it records when the renewal
            // was requested.
            var ts = UniqueTimeSource.GetUniqueTime();
            lock (_syncroot)
            {
                DbCommandContext db;
                using (db = OpenDatabase())
                {
                    // The "domain-renew" action records the renewal in the database. Nothing is
                    // signed at this step.
                    db.PrepareProcedure("DIGID_P_CertificateAuthority");
                    db.AddParameter("Action", "domain-renew");
                    db.AddDateTimeParameter("Timestamp", ts);
                    db.AddParameter("DomainName", domainname);
                    db.Command.ExecuteNonQuery();
                    Trace(true, LogSeverity.Information, "R5041-05: DIGID domain " + domainname.Quote() + " certificate renewal scheduled.");
                }
                // The reload passes createif inside the same lock. When the domain record comes
                // back flagged, GetDomainAuthority issues the replacement certificate before the
                // lock is released.
                GetDomainAuthority(domainname, true, false, true);
            }
        }
        #endregion

        #region Database Handling (Sec. 6.4)

        /// <summary>
        /// Opens the database.
        /// </summary>
        public DbCommandContext OpenDatabase()
        {
            // Precedence: the GetConnection delegate first, then Database.GetConnection(). When
            // both are missing or return null, ArgumentNullException is thrown naming Database.
            var connection = GetConnection?.Invoke() ?? Database?.GetConnection() ?? throw new ArgumentNullException(nameof(Database));
            return new DbCommandContext(connection, true);
        }

        /// <summary>
        /// Allocates a new certificate serial number for a domain or subordinate CA certificate issuance event.
        /// </summary>
        byte[] AllocateSerialNumber(DbCommandContext db, string domainname, X500DistinguishedName issuerName, DateTime ts)
        {
            // Reserves a serial number through the "allocate-serial" action and returns it as the
            // content bytes of a signed BER integer.
            IDataReader reader;
            byte[] retval = null;
            int disp;
            int number = 0;
            db.PrepareProcedure("DIGID_P_CertificateAuthority");
            db.AddParameter("Action", "allocate-serial");
            db.AddDateTimeParameter("Timestamp", ts);
            db.AddParameter("DomainName", domainname);
            db.AddParameter("IssuerName", issuerName.RawData);
            db.AddParameter("IssuerNameText", issuerName.Format(false));
            db.AddParameter("IssuerNameHashSHA1", issuerName.RawData.ToSHA1());
            TraceSQL(db, "allocate-serial");
            using (reader = db.Command.ExecuteReader())
            {
                // Disposition 2 supplies the number, and a later disposition-2 row would overwrite
                // it. Disposition 9 throws with the procedure's own message, and any other
                // disposition throws at once.
                while (reader.Read())
                {
                    switch (disp = reader.ReadInt32(0))
                    {
                        case 2: // DISP-ALLOCATED
                            number = reader.ReadInt32(1);
                            break;
                        case 9:
                            throw new ApplicationException(reader.ReadString(1));
                        default:
                            throw new ApplicationException("E4677-09: disposition " + disp);
                    }
                }
            }
            // Zero counts as "not received", so a serial of 0 is never issued, even if the
            // procedure reports it.
            if (number == 0)
            {
                throw new ApplicationException("E4677-10: serial number was not received.");
            }
            // The number is encoded as a signed integer, and only its value bytes become the
            // serial passed to the certificate factory.
            retval = BERNode.CreateSignedInteger(number, null).Value;
            return retval;
        }

        /// <summary>
        /// Stores a key container through the CA procedure. The issuer name fields, subject name
        /// fields and serial number are sent only when the matching argument is given.
        /// </summary>
        void WriteContainerToDatabase(DbCommandContext db, KeyContainer container, string action, X509Certificate2 issuer = null, X509Certificate2 subject = null, byte[] serialnumber = null)
        {
            // Each write takes its own timestamp, separate from the timestamp used when the serial
            // was allocated.
            var ts = Common.UniqueTimeSource.GetUniqueTime();
            db.PrepareProcedure("DIGID_P_CertificateAuthority");
            db.AddParameter("Action", action);
            db.AddDateTimeParameter("Timestamp", ts);
            db.AddParameter("DomainName", container.DomainName);
            db.AddParameter("Purpose", container.Purpose);
            db.AddParameter("KeyIdentifier", container.KeyIdentifier);
            db.AddParameter("ContainerData", container.ContainerData);
            db.AddParameter("ContainerPassword", container.EncryptedPassword);
            db.AddParameter("CertificateData", container.Certificate);
            db.AddParameter("CertificateHash", container.Certificate.ToSHA1());
            db.AddParameter("SubjectKeyIdentifier", container.SubjectKeyIdentifier);
            if (issuer != null)
            {
                db.AddParameter("IssuerName", issuer.IssuerName.RawData);
                db.AddParameter("IssuerNameText", issuer.IssuerName.Format(false));
                db.AddParameter("IssuerNameHashSHA1", issuer.IssuerName.RawData.ToSHA1());
            }
            IDataReader reader;
            byte[] binary;
            int disp;
            X500DistinguishedName subjname;
            if (subject != null && ((subjname = subject.SubjectName) != null) )
            {
                db.AddParameter("SubjectName", subjname.RawData);
                db.AddParameter("SubjectNameText", subjname.Format(false));
                db.AddParameter("SubjectNameHashSHA1", subjname.RawData.ToSHA1());
            }
            if (serialnumber != null)
            {
                db.AddParameter("SerialNumber", serialnumber);
            }
            TraceSQL(db, action + " " + container.DomainName);
            // Success means the procedure returns no rows. Any row throws: disposition 9 with the
            // procedure's message, and every other disposition, including 1, with a generic one.
            using (reader = db.Command.ExecuteReader())
            {
                while (reader.Read())
                {
                    switch (disp = reader.ReadInt32(0))
                    {
                        case 1:
                        default:
                            throw new ApplicationException("E4677-05: disposition = " + disp);
                        case 9: // DISP-ERROR
                            throw new ApplicationException(reader.ReadString(1));
                    }
                }
            }
        }
        #endregion

        #region Database CRUD (Sec. 6.4)
        /// <summary>
        /// Loads a key container from the current record.
        /// </summary>
        private P4671CertificateAuthority.KeyContainer ContainerLoad(IDataReader reader)
        {
            // Column 0 holds the disposition, which the caller has already read. Certificate and
            // SubjectKeyIdentifier are not filled here, because they are set only when a container
            // is written.
            var container = new KeyContainer();
            container.DomainName = reader.ReadString(1);
            container.Purpose = reader.ReadString(2);
            container.KeyIdentifier = reader.ReadBinary(3);
            container.ContainerData = reader.ReadBinary(4);
            container.EncryptedPassword = reader.ReadBinary(5);
            return container;
        }

        /// <summary>
        /// Opens a certificate file for a container
        /// </summary>
        private X509Certificate2 ContainerOpen(KeyContainer container)
        {
            string password;
            // A non-empty stored password is decrypted together with the container's
            // identification fields. An empty one is logged, and the PFX is opened with an empty
            // password.
            if (container.EncryptedPassword.Length != 0)
            {
                password = P4671KeyContainerProtection.DecryptContainerPassword(container, container.EncryptedPassword);
            }
            else
            {
                Warning(true, "W5033-11: DIGID key-container " + container.DomainName + " has no password set.");
                password = "";
            }
            // Exportable keeps the private key exportable, which CAExportKey and DomainExportKey
            // depend on.
            return new X509Certificate2(container.ContainerData, password, X509KeyStorageFlags.Exportable);
        }

        /// <summary>
        /// Writes the CA key container to the database.
        /// </summary>
        private void CAKeyContainerWrite(DbCommandContext db, X509Certificate2 cert)
        {
            // The CA container is always stored under domain "dsca" with purpose "ca", and
            // "dsca-get" reads that same container back.
            var container = new KeyContainer();
            container.DomainName = "dsca";
            container.Purpose = "ca";
            container.KeyIdentifier = GetKeyIdentifier(cert);
            container.SubjectKeyIdentifier = cert.GetSubjectKeyIdentifier();
            // Every import generates a new password, so each stored PFX has its own password,
            // which is kept only in encrypted form.
            var passtext = P4671KeyContainerProtection.GeneratePassword();
            container.ContainerData = cert.Export(X509ContentType.Pfx, passtext);
            // DomainName, Purpose and KeyIdentifier are set before encryption. They are the same
            // fields ContainerLoad restores before ContainerOpen decrypts the password.
            container.EncryptedPassword = P4671KeyContainerProtection.EncryptContainerPassword(container, passtext);
            container.Certificate = cert.RawData;
            // The action is "dsca-set", and only the subject name parameters are added. No issuer
            // or serial number is sent.
            WriteContainerToDatabase(db, container, "dsca-set", null, cert);
        }

        /// <summary>
        /// Issues a domain authority certificate signed by the subordinate CA key and stores it as
        /// a password-protected container. The caller's command context is used, so this runs on
        /// GetDomainAuthority's connection.
        /// </summary>
        private void DomainCertificateIssue(DbCommandContext db, string domainname)
        {
            byte[] serialnumber;
            var factory = new P4671DomainAuthorityFactory(domainname, ServicesHostName);
            var cert = CAKey;
            var ts = UniqueTimeSource.GetUniqueTime();
            // The serial is allocated and recorded before the certificate exists, and any retries
            // below reuse the same serial.
            serialnumber = AllocateSerialNumber(db, domainname, cert.IssuerName, ts);
            // The domain certificate's validity is clipped to the CA's. If the CA expires in four
            // years, the domain certificate ends then and not after the default ten years.
            var duration = GetValidityInterval(cert);
            Trace(true, $"M5044-25: using CA {CAKey.Subject.Quote()} to sign {domainname.Quote()} ...");
            X509Certificate2 newdomaincert = factory.CreateCertificate(CAKey, duration.Item1, duration.Item2, serialnumber);
            // Mono drops a key one of whose private parameters begins with a zero byte, so the
            // certificate comes back without it: the domain key is made again, for the same serial.
            while (!newdomaincert.HasPrivateKey)
                newdomaincert = new P4671DomainAuthorityFactory(domainname, ServicesHostName).CreateCertificate(CAKey, duration.Item1, duration.Item2, serialnumber);
            X509Certificate2Collection exportchain = new X509Certificate2Collection();
            exportchain.Add(CACertificate);
            exportchain.Add(newdomaincert);
            var passtext = P4671KeyContainerProtection.GeneratePassword();
            var container = new KeyContainer();
            // The PFX stores the domain certificate together with the CA certificate. Mono exports
            // only the last certificate of a collection, so the domain certificate, whose key the
            // container is opened for, goes last.
            container.ContainerData = exportchain.Export(X509ContentType.Pfx, passtext);
            // The key identifier is the SHA-1 of the domain certificate's public key, so that it
            // matches what GetKeyIdentifier gives for the same key elsewhere.
            container.KeyIdentifier = GetKeyIdentifier(newdomaincert);
            container.DomainName = domainname;
            container.Purpose = "U4676-08:domain-ca";
            container.Certificate = newdomaincert.RawData;
            container.SubjectKeyIdentifier = newdomaincert.GetSubjectKeyIdentifier();
            // Identification fields are assigned before the password is encrypted, following the
            // same ordering rule as CAKeyContainerWrite.
            container.EncryptedPassword = P4671KeyContainerProtection.EncryptContainerPassword(container, passtext);
            // The "register" action sends the CA certificate as the issuer together with the
            // allocated serial. The subject argument is null, so no subject name parameters are
            // added.
            WriteContainerToDatabase(db, container, "register", CACertificate, null, serialnumber);
            Trace(true, $"M5058-08: domain {domainname.Quote()} certificate {newdomaincert.GetCertHashString()} created:"
                , BERNode.Parse(newdomaincert.RawData).ToPrettyString()
                , exportchain.ToDebugString()
                );
        }

        #endregion

        #region Certificate Issuance

        /// <summary>
        /// Initiates a certificate issuance event.
        /// </summary>
        private CertificateIssuerInfo IssuePrepare(P4671CertificateRequestHost q, X509Certificate2 issuer)
        {
            DbCommandContext db;
            CertificateIssuerInfo info = null;
            int disp, serial;
            IDataReader reader;
            DateTime ts;

            using (db = OpenDatabase())
            {
                // Each issuance step takes its own timestamp. Capture runs later with a different
                // one.
                ts = UniqueTimeSource.GetUniqueTime();
                db.PrepareProcedure("DIGID_P_CertificateIssue");
                db.AddDateTimeParameter("Timestamp", ts);
                db.AddParameter("Action", "prepare");
                db.AddParameter("DomainName", q.DomainName);
                db.AddParameter("UserName", q.P.RequestedName);
                db.AddParameter("KeyIdentifier", q.KeyIdentifier);
                db.AddParameter("KeyId32", q.KeyIdentifier.ToBase32());
                db.AddParameter("PublicKey", q.EncodedPublicKey);
                db.AddParameter("Algorithm", q.KeyAlgorithm);
                db.AddParameter("KeySize", q.PublicKey.KeySize);
                db.AddParameter("IssuerName", issuer.SubjectName.RawData);
                db.AddParameter("IssuerNameText", issuer.SubjectName.Format(false));
                db.AddParameter("IssuerNameHashSHA1", issuer.SubjectName.RawData.ToSHA1());
                db.AddParameter("AccessToken", q.P.AccessToken);
                TraceSQL(db, "prepare " + q.P.RequestedName);
                using (reader = db.Command.ExecuteReader())
                {
                    // Only the first row is read. If the procedure returns none, info stays null.
                    if (reader.Read())
                    {
                        switch (disp = reader.ReadInt32(0))
                        {
                            case 1: // DISP-ISSUE
                                info = new CertificateIssuerInfo();
                                // The issuer is copied from its raw bytes, so the issuer
                                // information carries no private key.
                                info.IssuerCertificate = new X509Certificate2(issuer.RawData);
                                serial = reader.ReadInt32(1);
                                // The procedure assigns the serial, which is then encoded the same
                                // way as in AllocateSerialNumber.
                                info.SerialNumber = BERNode.CreateSignedInteger(serial, null).Value;
                                // The repository URI lists come from columns 2 and 4, and the
                                // options from column 3. All three may be null.
                                info.RepositoryURIs = RepositoryUriValidator.ParseRepositoryURILists(
                                    reader.ReadString(2, true), reader.ReadString(4, true));
                                info.RepositoryOptions = reader.ReadInt32(3, true);
                                break;
                            case 3:
                                // Disposition 3 means a procedure error, and disposition 9 an
                                // access-token rejection. If the message column is null, the
                                // supplied default text is used.
                                throw new ApplicationException(reader.ReadString(1, true, "E4988-09: unspecified issuer procedure error."));
                            case 9:
                                throw new AccessTokenException(reader.ReadString(1, true, "E4988-10: access token error."));
                            default:
                                throw new NotSupportedException("E4671-12: disposition " + disp + " was not handled.");
                        }
                    }
                }
            }
            return info;
        }

        /// <summary>
        /// Completes a certificate issuance event.
        /// </summary>
        private void IssueComplete(P4671CertificateRequestHost q, X509Certificate2 outcert, X509Certificate2 cacert)
        {
            DbCommandContext db;
            IDataReader reader;
            int disp;
            DateTime ts;

            using (db = OpenDatabase())
            {
                ts = UniqueTimeSource.GetUniqueTime();
                // The capture runs inside a transaction. Any row from the procedure throws before
                // CommitTransaction, so only a run that returns no rows is committed.
                db.BeginTransaction();
                db.PrepareProcedure("DIGID_P_CertificateIssue");
                db.AddDateTimeParameter("Timestamp", ts);
                db.AddParameter("Action", "capture");
                db.AddParameter("DomainName", q.DomainName);
                db.AddParameter("UserName", q.P.RequestedName);
                db.AddParameter("KeyIdentifier", q.KeyIdentifier);
                db.AddParameter("CertificateData", outcert.RawData);
                db.AddParameter("CertificateHash", outcert.RawData.ToSHA1());
                db.AddParameter("SubjectKeyIdentifier", outcert.GetSubjectKeyIdentifier());
                db.AddParameter("IssuerName", cacert.SubjectName.RawData);
                db.AddParameter("IssuerNameText", cacert.SubjectName.Format(false));
                db.AddParameter("AccessToken", q.P.AccessToken);
                TraceSQL(db, "capture " + q.P.RequestedName);
                using (reader = db.Command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        switch (disp = reader.ReadInt32(0))
                        {
                            case 9:
                                throw new ApplicationException(reader.ReadString(1));
                            default:
                                Warning(true, "W4673-10: @IssueComplete: unhandled disposition = " + disp + " ...");
                                throw new NotSupportedException("E4673-09: disposition " + disp + " was not handled.");
                        }
                    }
                }
                db.CommitTransaction();
            }
        }

        /// <summary>
        /// Parses the data provided in a CRL import block
        /// </summary>
        private CRLInfo ParseCRLInfo(byte[] crlbytes)
        {
            BERNode exts = null;
            var retval = new CRLInfo();
            // Reads the CRL as DER. Node 0 of the CertificateList is the to-be-signed part, and
            // the indexes below assume its optional version field is present, placing the issuer
            // at 2 and thisUpdate at 3.
            var root = BERNode.Parse(crlbytes);
            var tbs = root.Nodes[0];
            retval.CRLBytes = crlbytes;
            retval.CRLHashSHA1 = crlbytes.ToSHA1();
            retval.Issuer = tbs.Nodes[2];
            retval.ThisUpdate = tbs.Nodes[3].GetUTCTime();
            // nextUpdate and the revoked entries are optional, so the extensions block is found by
            // its CS0C tag rather than by position.
            for (var i = 4; i < tbs.Nodes.Count; i++)
            {
                if (tbs.Nodes[i].Tag == UniversalTags.CS0C)
                {
                    exts = tbs.Nodes[i].Nodes[0];
                    break;
                }
            }
            Check(exts != null, "E5047-09: certificate extensions required.");
            foreach (BERNode ext in exts.Nodes)
            {
                var opos = false;
                // An extension is an OID, an optional BOOLEAN critical flag, and an octet string.
                // When the flag is present, the value moves from index 1 to index 2.
                var offset = 1;
                var oid = ext.Nodes[0].GetObjectIdentifier();
                if (ext.Nodes[offset].Tag == UniversalTags.BOOLEAN)
                {
                    opos = ext.Nodes[offset].GetBooleanValue();
                    offset++;
                }
                var val = ext.Nodes[offset];
                switch (oid.ToString())
                {
                    // The CRL number extension: the octet string contents are parsed again as an
                    // INTEGER. If this extension is missing, CRLNumber stays 0.
                    case "2.5.29.20":
                        retval.CRLNumber = BERNode.Parse(val.Value).GetInt64();
                        break;
                    // The authority key identifier extension: the first element of the inner
                    // SEQUENCE is taken to be the key identifier. If this extension is missing,
                    // the field stays null.
                    case "2.5.29.35":
                        var keyid = BERNode.Parse(val.Value);
                        retval.AuthorityKeyIdentifier = keyid.Nodes[0].Value;
                        break;
                }
            }
            return retval;
        }

        #endregion

        #region Key Management

        /// <summary>
        /// Collects the certificates in argument order, which fixes their order in the exported
        /// PKCS#7.
        /// </summary>
        private X509Certificate2Collection ExportPkcs7Certificates(params X509Certificate2[] cs)
        {
            var collection = new X509Certificate2Collection();
            collection.AddRange(cs);
            return collection;
        }

        private byte[] GetKeyIdentifier(X509Certificate2 c)
        {
            // SHA-1 of the public key's encoded value, without the algorithm identifier.
            return c.PublicKey.EncodedKeyValue.RawData.ToSHA1();
        }

        /// <summary>
        /// Gets the domain authority.
        /// </summary>
        private X509Certificate2 GetDomainAuthority(string domainname, bool createif = false, bool nothrow = false, bool wantkey = true)
        {
            IDataReader reader;
            X509Certificate2 found = null;
            bool retried = false, domainvalid = false;
            KeyContainer container;
            int disp;
            // The performance event is always keyed as a read. A second key is added only when a
            // certificate was issued.
            using (var perf = new PerformanceEvent(new[] { "P4671.Authority.Domain.Read" }))
            using (var db = OpenDatabase())
            {
                while (true)
                {

                    db.PrepareProcedure("DIGID_P_CertificateAuthority");
                    // "domain-load" returns the key container so the private key is available.
                    // "domain-query" returns only the certificate.
                    db.AddParameter("Action", wantkey ? "domain-load" : "domain-query");
                    db.AddParameter("DomainName", domainname);
                    TraceSQL(db, "load " + domainname);
                    using (reader = db.Command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            switch (disp = reader.ReadInt32(0))
                            {
                                // Disposition 1 is a bare certificate with its flag in column 2.
                                // Disposition 2 is a container with its flag in column 6, and it
                                // is opened with the decrypted private key.
                                case 1:     // DISP-CERT
                                    found = new X509Certificate2(reader.ReadBinary(1));
                                    domainvalid = (1 == reader.ReadInt32(2, true));
                                    break;
                                case 2:     // DISP-CONTAINER
                                    container = ContainerLoad(reader);
                                    domainvalid = (1 == reader.ReadInt32(6, true));
                                    found = ContainerOpen(container);
                                    break;
                                default:
                                    Warning(true, "M4680-01: disposition " + disp + " not handled.");
                                    break;
                            }
                        }
                    }

                    // A found certificate is returned unless createif is set and the record's flag
                    // is 1. Example: flag 0 returns at once. Flag 1 with createif leads to a new
                    // certificate and a second query. Nothing found with createif also leads to a
                    // new certificate.
                    if (found != null && !(createif && domainvalid))
                    {
                        Trace(Verbose, "M4677-06: DIGID domain certificate " + found.Subject.Quote() + " (" + found.GetCertHashString() + ") loaded:",
                            ToDebugInfo(found).ToDebugString());
                        break;
                    }
                    // After one issuance, retried and the cleared createif make the next pass
                    // return whatever the query then finds, without issuing again.
                    if (createif && !retried)
                    {
                        retried = true;
                        Warning(Verbose, "W4671-04: service authority certificate for domain " + domainname.Quote() + " was not found, try creating ...");
                        DomainCertificateIssue(db, domainname);
                        createif = false;
                    }
                    else
                    {
                        break;
                    }
                    perf.AddEventKey("P4671.Authority.Domain.Create");
                }
            }
            // With nothrow set, callers get null for a missing domain and must check for it.
            if (found == null && !nothrow)
            {
                throw new System.IO.FileNotFoundException("E4673-07: domain authority credential unavailable.");
            }
            return found;
        }

        /// <summary>
        /// Calculates the certificate validity interval.
        /// </summary>
        (DateTimeOffset since, DateTimeOffset until) GetValidityInterval(X509Certificate2 issuercert = null, DateTime? timestamp = null, int? duration = null)
        {
            var tsnow = DateTime.UtcNow;
            // round to the start of day to compare issuer validity to avoid NotBefore failures.
            var now = new DateTime(tsnow.Year, tsnow.Month, tsnow.Day, 0, 0, 0, DateTimeKind.Utc);
            var since = now;
            // The default lifetime is ten years from the start of the current UTC day. The
            // issuer's dates then narrow it, so a subordinate certificate never starts before its
            // issuer or outlives it.
            var until = now.AddYears(duration ?? 10);
            if (issuercert != null)
            {
                if (since < issuercert.NotBefore)
                    since = issuercert.NotBefore;
                if (issuercert.NotAfter < until)
                    until = issuercert.NotAfter;
            }
            return (new DateTimeOffset(since), new DateTimeOffset(until));
        }

        #endregion

        #region Data Classes

        /// <summary>
        /// Private key material as stored in the database. ContainerData is a password-protected
        /// PFX, and EncryptedPassword is its password after protection. The domain, purpose and key
        /// identifier come from the base class.
        /// </summary>
        private class KeyContainer : KeyContainerIdentification
        {
            public byte[] ContainerData;
            public byte[] EncryptedPassword;
            public byte[] Certificate;
            public byte[] SubjectKeyIdentifier;
        }

        /// <summary>
        /// Result of a CRL-signer lookup. Only the certificate id is used when importing a CRL.
        /// </summary>
        private class CertInfo
        {
            public int CertificateID;
            public string DomainName;
        }

        /// <summary>
        /// Fields taken from a CRL by ParseCRLInfo. SetCRL uses them to find the signer and to
        /// store the list.
        /// </summary>
        private class CRLInfo
        {
            public byte[] CRLBytes;
            public byte[] CRLHashSHA1;
            public DateTime ThisUpdate;
            public long CRLNumber;
            public byte[] AuthorityKeyIdentifier;
            public BERNode Issuer;
        }

        #endregion
    }
}
