/*
 * Loads, creates, saves and opens X.509 credentials from PKCS#12 files, in-memory PKCS#12 bytes,
 * streams and the platform certificate stores, and turns them into security contexts. The Load
 * overloads, the OpenCredential overloads and ISecurityTransfer.Import all end in
 * OpenCredentialCached. It asks the validator for a chain entry and passes CreateCredential as the
 * factory that builds a PfxSecurityCredential and registers it with the base service. Save goes
 * the other way, writing either to a certificate store or to a PFX file depending on the
 * parameters. Passwords travel as IPasswordHandle and become plain text only at import or export.
 * Trust-manager queries are forwarded to PfxRootCertificates.Instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

using Common;
using Serialization.BER;

using Security;
using Security.Context;
using Security.P4363;
using Security.Passwords;
using Security.Interfaces.Passwords;

using DORLERIA.Diagnostics;
using DORLERIA.Exceptions;
using DORLERIA.Security.Data;
using DORLERIA.Security.Abstract;
using DORLERIA.Configuration;

namespace DORLERIA.Security
{
    public class PfxProtectionService : global::Security.P4363.Abstract.ProtectionService, IAONProtectionService, IDatabaseProtectionService, ICertificateTrustManager, ISecurityTransfer
    {
        /// <summary>
        /// Holds the first instance ever constructed. Later constructions leave it unchanged and
        /// only log a warning.
        /// </summary>
        static PfxProtectionService _firstinstance = null;

        // ----------------------------------------------------------------------------------------------------
        //                                      PROTECTION SERVICE INSTANCE
        // ----------------------------------------------------------------------------------------------------
        protected int ID { get; }

        // ----------------------------------------------------------------------------------------------------
        //                                            TRUST MANAGEMENT
        // ----------------------------------------------------------------------------------------------------
        internal X509Certificate2Collection TrustedRoots { get; }
        internal X509Certificate2Collection AdditionalCertificates { get; }

        /// <summary>
        /// Returns PfxRootCertificates.Instance on every access. The explicit
        /// ICertificateTrustManager members at the end of the class all delegate to it rather than
        /// to TrustedRoots.
        /// </summary>
        public ICertificateTrustManager TrustedRootsManager => PfxRootCertificates.Instance;
        /// <summary>
        /// Built with this service. OpenCredentialCached uses it to map loose certificates to a
        /// chain entry.
        /// </summary>
        public PfxCertificateValidator Validator { get; }

        public PfxProtectionService()
        {
            // The allocated ID appears in ToString, so log headers from different instances can be
            // told apart.
            ID = ObjectIDFactory.Allocate();
            TrustedRoots = new X509Certificate2Collection();
            AdditionalCertificates = new X509Certificate2Collection();
            Validator = new DORLERIA.Security.PfxCertificateValidator(this);

            // Only the first instance is remembered. A later one is still fully usable, but it
            // logs a warning whose stack trace shows where it was created.
            if (_firstinstance == null)
                _firstinstance = this;
            else
                Log.CreateWarning().WithHeader("R5072-22: secondary instance of PFX service created.").WithStackTrace().Submit();
        }

        /// <summary>
        /// Produces text such as "PfxProtectionService(7)". GetType returns the runtime type, so a
        /// subclass shows its own name.
        /// </summary>
        public override string ToString() => base.GetType().Name + "(" + ID.ToString() + ")";

        // ----------------------------------------------------------------------------------------------------
        //                                            CLASS WIDE FUNCTIONS
        // ----------------------------------------------------------------------------------------------------
        protected override bool ShowVerbose => base.ShowVerbose || ClassTrace.IsTraceEnabled(typeof(PfxProtectionVerboseTraceFlag));
        /// <summary>
        /// Verbose output is on when the base enables it or the class trace flag is set. Warnings
        /// share this switch, so failed opens in OpenCredentialCached are logged only when verbose
        /// tracing is on.
        /// </summary>
        protected bool ShowWarnings => ShowVerbose;

        /// <summary>
        /// Throws ApplicationException when the condition is false, using the generic message if
        /// none is given. It guards SaveToStore and OpenFromPkcs12Content.
        /// </summary>
        void Check(bool condition, string message = null)
        {
            if (!condition)
                throw new ApplicationException(message ?? "E4516-09: trust manager check.");
        }

        /// <summary>
        /// Joins the two parts with a slash, e.g. "server" and "k1" give "server/k1".
        /// </summary>
        public static string DeriveUserName(string certname, string keyid)
        {
            return certname + "/" + keyid;
        }

        public static string DerivePfxFileName(ICredentialParameters p)
        {
            // FileName takes precedence over Name. If the chosen value is null, empty or
            // whitespace, an ArgumentException is thrown before any path work.
            var fn = p.FileName ?? p.Name;
            if (string.IsNullOrWhiteSpace(fn))
                throw new System.ArgumentException("E4831-02: username or filename required.");

            // Rooted names are used as given. Relative ones are placed under the parameters'
            // SecurityDirectory, or under DORLERIAConfiguration.CredentialDirectory when that is
            // null.
            if (!Path.IsPathRooted(fn))
            {
                var dir = p.SecurityDirectory;
                if (dir != null)
                    fn = Path.Combine(dir, fn);
                else
                    fn = Path.Combine(DORLERIAConfiguration.CredentialDirectory, fn);
            }

            // The extension test ignores case: "svc.PFX" is kept, "svc" becomes "svc.pfx", and
            // "svc.p12" becomes "svc.p12.pfx".
            if (!fn.EndsWith(".pfx", StringComparison.InvariantCultureIgnoreCase))
                fn += ".pfx";

            // GetFullPath collapses ".." segments and resolves a still-relative directory against
            // the current working directory. For example, SecurityDirectory "certs" with Name
            // "svc" yields "<cwd>/certs/svc.pfx".
            fn = Path.GetFullPath(fn);
            return fn;
        }


        // ----------------------------------------------------------------------------------------------------
        //                                        BASICS: CREATION of/from PFX-FILES  & STREAMS
        // ----------------------------------------------------------------------------------------------------


        public ISecurityContext Load(string filename, object password = null)
        {
            // Wrapping the filename in parameters makes the naming rules of DerivePfxFileName
            // apply to it.
            var credpars = new CredentialParameters();
            credpars.FileName = filename;
            // A string is converted to a handle. Null is also converted through
            // FromPlainText(null), so LoadFromFile always receives a handle. An existing handle is
            // used directly, and any other type raises NotSupportedException.
            if (password is string s)
                credpars.Password = PasswordFactory.FromPlainText(s);
            else if (password == null)
                credpars.Password = PasswordFactory.FromPlainText(null);
            else if (password is IPasswordHandle hpwd)
                credpars.Password = hpwd;
            else
                throw new System.NotSupportedException($"E4735-24: PFX password argument [{password?.GetType()?.FullName ?? null}] was not supported.");

            // Goes straight to the file path, skipping the store and in-memory branches of
            // OpenCredential.
            return LoadFromFile(credpars);
        }


        ISecurityContext LoadFromFile(ICredentialParameters cp)
        {
            // LoadFromFile reads the whole file, imports it, and stores the parameters on the
            // resulting context under the attribute "parameters".
            string credfile = DerivePfxFileName(cp);
            if (string.IsNullOrWhiteSpace(credfile))
                throw new ArgumentException("E4588-18: credential filename was missing.");
            // Checking first gives a plain FileNotFoundException for a missing file instead of the
            // wrapped ApplicationException raised by the catch below.
            if (!File.Exists(credfile))
                throw new FileNotFoundException("E4588-20: credential file " + credfile.Quote() + " not found.");

            ISecurityContext cred;
            try
            {
                var content = System.IO.File.ReadAllBytes(credfile);
                cred = OpenFromPkcs12Content(content, cp.Password);
                cred.SetAttribute("parameters", cp);
            }
            catch (Exception e)
            {
                // Only a CryptographicException with exactly this HResult becomes
                // InvalidPasswordException. Every other failure, including Check failures and
                // validator errors, is wrapped in ApplicationException naming the file.
                if (e is CryptographicException ce && ce.HResult == -2147024810) // invalid password
                    throw new InvalidPasswordException("E4517-02: credential file " + credfile.Quote() + " invalid or missing password.", e);
                throw new System.ApplicationException("E4422-02: failed to load credential from " + credfile.Quote() + ".", e);
            }

            return cred;
        }

        public ISecurityContext Load(byte[] data, string password, bool persistkeyset = true)
        {
            ISecurityContext cred;
            try
            {
                var cp = new CredentialParameters();
                cp.Pkcs12Content = data;
                cp.Password = PasswordFactory.FromPlainText(password);
                // Passes through OpenCredential, which reaches OpenFromPkcs12Content when UseStore
                // is off and the content is non-null.
                cred = this.OpenCredential(cp);
            }
            catch (Exception e)
            {
                // Every failure here, including a wrong password, surfaces as
                // ApplicationException; unlike file loading, no InvalidPasswordException is
                // separated out.
                throw new System.ApplicationException("E4422-04: failed to load credential from PKCS#12 content.", e);
            }
            return cred;
        }

        public ISecurityContext Load(Stream certdata)
        {
            // The stream is read to the end, and the certificates are parsed without a password.
            // They go straight to OpenCredentialCached, without the private-key check that
            // OpenFromPkcs12Content applies.
            var bytes = certdata.ReadAllBytes();

            ISecurityContext cred;
            var col = PfxCertificateLoader.GetCollection(bytes);
            cred = this.OpenCredentialCached(col.Cast<X509Certificate2>());
            return cred;
        }

        // ----------------------------------------------------------------------------------------------------
        //                                        BASICS: CREATION of CREDENTIALS
        // ----------------------------------------------------------------------------------------------------

        public SecurityStatusResult CreateCredential(CredentialParameters p)
        {
            // Delegates to DORLERIACertificateFactory and returns its status result, not an opened
            // security context.
            return DORLERIACertificateFactory.CreateCredential(p);
        }

        // ---------------------------------------------- OPENING CREDENTIALS BASED ON PARAMETERS ---------------------------------

        public ISecurityContext OpenCredential(CredentialParameters p)
        {
            ISecurityContext cred;
            // Store lookup uses Name, StoreName, CertHash and UseMachineStore; the password is not
            // consulted on this branch. Otherwise in-memory content takes precedence over a file
            // name.
            if (p.UseStore)
                cred = this.TryOpenFromCertStore(p.Name, p.StoreName, p.CertHash, p.UseMachineStore);
            else
            {
                var content = p.Pkcs12Content;
                if (content != null)
                    cred = this.OpenFromPkcs12Content(content, p.Password);
                else
                    cred = this.LoadFromFile(p);
            }

            return cred;
        }

        // ---------------------------------------------- OPENING CREDENTIALS BASED ON PARAMETERS ---------------------------------
        public ISecurityContext OpenCredential(X509Certificate2 c)
        {
            // A single certificate is wrapped in an array so it follows the same chain path as
            // collections.
            var cert = new X509Certificate2[] { c };
            return OpenCredentialCached(cert);
        }

        public ISecurityContext OpenCredential(X509Certificate2Collection col)
        {
            return OpenCredentialCached(col.Cast<X509Certificate2>());
        }

        // ---------------------------------------------------------------------------------------------------
        //                                              Writing CREDENTIALS
        // ---------------------------------------------------------------------------------------------------

        public void Save(ISecurityContext s, CredentialParameters p)
        {
            // The primary certificate is read with argument false. A context without one is
            // rejected before a destination is chosen, even though only the file path uses it
            // directly.
            var primarycert = s.GetX509Certificate2(false);
            var certcol = s.GetX509CertificateCollection();
            if (primarycert == null)
                throw new System.ArgumentException($"E4586-25: security context [{s}] has no associated X.509 certificate.");

            // Store saving writes the whole certificate collection. File saving exports from the
            // context or from the primary certificate.
            if (p.UseStore)
                this.SaveToStore(certcol, p);
            else
                this.SaveToFile(s, primarycert, p);
        }

        // ----------------------------------------------------------------------------------------------------
        //                                                  FILE IN/OUT
        // ----------------------------------------------------------------------------------------------------


        void SaveToFile(ISecurityContext s, X509Certificate2 c, CredentialParameters p)
        {
            string cn = p.Name ?? s.CommonName;
            string fn = DerivePfxFileName(p);

            byte[] rawblob;
            // A PfxSecurityCredential exports itself. Any other context exports only the primary
            // certificate. Either way the password must be readable: GetPasswordPlainText without
            // canbenull throws NotSupportedException on a null or unreadable handle.
            if (s is Security.PfxSecurityCredential scred)
                rawblob = scred.ExportToPkcs12(this.GetPasswordPlainText(p.Password));
            else
                rawblob = c.Export(X509ContentType.Pfx, this.GetPasswordPlainText(p.Password));

            // The overwrite warning is forced on regardless of verbosity. File.Create then
            // truncates the existing file.
            if (File.Exists(fn))
                base.Warning(true, $"W4586-26: overwriting credential file " + fn.Quote() + ".");

            using (Stream s2 = System.IO.File.Create(fn))
            {
                s2.Write(rawblob);
            }

            base.Trace(ShowVerbose, "M4427-03: PFX file " + fn.Quote() + " was written.");
        }

        // ----------------------------------------------------------------------------------------------------
        //                                                  STORE IN/OUT
        // ----------------------------------------------------------------------------------------------------
        // writing certificates from pkcs12/store to local keystore
        void SaveToStore(X509Certificate2Collection certcol, CredentialParameters p)
        {
            // The store location follows UseMachineStore, and the store name defaults to "MY".
            var ws = p.UseMachineStore ? StoreLocation.LocalMachine : StoreLocation.CurrentUser;
            string wn = p.StoreName ?? "MY";
            // An empty collection fails here with the generic Check message, before index 0 is
            // touched.
            Check(0 < certcol.Count);
            // Only the first entry is replaced, through ReloadWithPrivateKey(true), in the
            // collection passed in. The remaining entries are added to the store as they are.
            certcol[0] = certcol[0].ReloadWithPrivateKey(true);
            using (X509Store store = new X509Store(wn, ws))
            {
                store.Open(OpenFlags.ReadWrite);
                store.AddRange(certcol);
            }
            base.Trace(ShowVerbose, "M4517-11: certificate was written to " + (ws.ToString() + "/" + wn).Quote() + ".");
        }

        // writing certificates from pkcs12/store to local keystore
        void SaveToStore(X509Certificate2 c, CredentialParameters p)
        {
            // Same location and name rules as the collection overload, but it adds one certificate
            // with no count check and no reload.
            var ws = p.UseMachineStore ? StoreLocation.LocalMachine : StoreLocation.CurrentUser;
            string wn = p.StoreName ?? "MY";
            using (X509Store store = new X509Store(wn, ws))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(c);
            }
            base.Trace(ShowVerbose, "M4517-11: certificate was written to " + (ws.ToString() + "/" + wn).Quote() + ".");
        }

        // ----------------------------------------------------------------------------------------------------
        //                                             INTERNAL HELPER FUNCTION
        // ----------------------------------------------------------------------------------------------------
        ISecurityContext OpenCredentialCached(IEnumerable<X509Certificate2> argcerts)
        {
            // The exception is kept in iex so the finally block can tell failure from success. The
            // bare throw keeps the original stack trace.
            Exception iex = null;
            ISecurityContext cred = null;
            try
            {
                var certchain = this.Validator.GetCertificateEntry(argcerts);
                // The validator maps the certificates to a chain entry, and AssociateCredential
                // receives CreateCredential as the factory it may call with the chain array.
                cred = certchain.AssociateCredential(this.CreateCredential);
            }
            catch (Exception ex)
            {
                iex = ex;
                throw;
            }
            finally
            {
                // Runs on both paths. It enumerates argcerts again to build log text, and uses
                // "(unknown)" when no credential exists.
                var certchain = argcerts.ToDebugString();
                var name = cred?.UserName?.Quote() ?? "(unknown)";

                // Failures are logged as Error only when ShowWarnings is on. Successes are logged
                // as Debug with a stack trace only when verbose.
                if (iex != null)
                {
                    if (this.ShowWarnings)
                        Log.Create(LogSeverity.Error).WithHeader("[" + this.ToString().PadRight(30) + "] E5073-16: PFX credential open failed: " + iex.Message).WithData(certchain).WithExceptionData(iex).Submit();
                }
                else if (this.ShowVerbose)
                    Log.Create(LogSeverity.Debug).WithHeader("[" + this.ToString().PadRight(30) + "] Q5073-10: PFX credential " + name + " open [" + cred + "]:").WithData(certchain).WithData(cred?.ToDebugString()).WithStackTrace().Submit();
            }

            return cred;
        }

        ISecurityContext CreateCredential(X509Certificate2[] chain)
        {
            // Each new credential is registered with the base service through AddCredential before
            // it is traced and returned.
            var sec = new PfxSecurityCredential(this, chain);
            base.AddCredential(sec);
            this.Trace(ShowVerbose, "M5073-12: PFX credential " + sec.UserName.Quote() + " created [" + sec + "]:", sec.ToDebugString());
            return sec;
        }

        // ----------- Try loading Certificate from keystore ---------------------------

        ISecurityContext TryOpenFromCertStore(string username, string storename = null, string certhashprefix = null, bool usemachinestore = false)
        {
            X509Certificate2 foundcertificate = null;

            X509Certificate2Collection certcol;
            List<X509Certificate2> selcertcol = new List<X509Certificate2>();

            storename = storename ?? "MY";
            // CurrentUser is always searched first. LocalMachine is added only when
            // usemachinestore is set. The loop stops at the first location with a selected
            // certificate, so a user-store hit hides machine-store ones.
            var storelocs = usemachinestore ?
                    new[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine } :
                    new[] { StoreLocation.CurrentUser };

            foreach (var storeloc in storelocs)
            {
                try
                {
                    using (var store = new X509Store(storename, storeloc))
                    {
                        store.Open(OpenFlags.ReadOnly);
                        // A user name takes precedence over a thumbprint. With neither, the
                        // ArgumentException is caught below as a store warning, and the method
                        // ends with the not-found FileNotFoundException. Find is called with
                        // validOnly false, so expired or untrusted certificates are included.
                        if (!string.IsNullOrEmpty(username))
                            certcol = store.Certificates.Find(X509FindType.FindBySubjectName, username, false);
                        else if (certhashprefix != null)
                            certcol = store.Certificates.Find(X509FindType.FindByThumbprint, certhashprefix, false);
                        else
                            throw new System.ArgumentException("E4987-08: subject-name or thumbprint argument required.");

                        foreach (X509Certificate2 cert in certcol.Cast<X509Certificate2>())
                        {
                            var foundusername = cert.ExtractUserName();
                            // Store matching on subject name is by substring, so each hit is kept
                            // only if its extracted user name equals the requested name exactly.
                            // In a thumbprint-only search the username is null or empty, and every
                            // certificate found is kept.
                            if (string.IsNullOrEmpty(username) || username == foundusername)
                                selcertcol.Add(cert);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure opening or searching this location is logged as a forced
                    // warning, and the next location is tried.
                    this.Warning(true, "W5148-06: read certstore " + storeloc.ToString() + "/" + storename + " failed, ignored:", ex);
                }

                if (0 < selcertcol.Count)
                    break;
            }

            // The hash-prefix filter runs after the loop, comparing without regard to case; prefix
            // "ab12" keeps hashes starting "AB12". If the user-store hits are all filtered out,
            // the machine store is not searched again.
            if (certhashprefix != null)
                selcertcol = selcertcol.Where(c => c.GetCertHashString().StartsWith(certhashprefix, StringComparison.InvariantCultureIgnoreCase)).ToList();

            // Exactly one remaining certificate is required: zero gives FileNotFoundException, and
            // two or more give ApplicationException listing the candidates.
            if (selcertcol.Count == 1)
                foundcertificate = selcertcol.First();
            else if (selcertcol.Count == 0)
                throw new FileNotFoundException("E4517-05: certificate was not found in platform keystores (" + storelocs.ToSeparatorList() + ").");
            else
                throw new System.ApplicationException("E4517-06: certificate specification ambigous, possible candidates: " + selcertcol.Select(c => c.ToPrintableString()).ToSeparatorList());

            ISecurityContext cred;
            // Only the selected certificate is handed to the validator; no other certificates are
            // taken from the store.
            cred = OpenCredential(foundcertificate);

            return cred;
        }

        // ----------- Try loading Certificate from P#12 content ---------------------------
        ISecurityContext OpenFromPkcs12Content(byte[] content, IPasswordHandle hpassword)
        {
            // The password may be null or unreadable here because canbenull is true, so null is
            // passed to Import.
            string pwd = GetPasswordPlainText(hpassword, true);

            // MachineKeySet puts keys in the machine key store, Exportable allows the later
            // PKCS#12 re-export in SaveToFile, and PersistKeySet keeps the key container after the
            // certificate object is released.
            X509KeyStorageFlags keyparms =
                X509KeyStorageFlags.MachineKeySet
                | X509KeyStorageFlags.Exportable
                | X509KeyStorageFlags.PersistKeySet;

            var certcol = new X509Certificate2Collection();
            certcol.Import(content, pwd, keyparms);
            Check(0 < certcol.Count, "E4680-32: key container does not contain any certificates.");

            // Only the first imported certificate is required to carry a private key; the others
            // may be public-only.
            var cert = certcol[0];
            Check(cert.HasPrivateKey, "E4680-33: certificate private-key required.");

            ISecurityContext cred;
            cred = OpenCredentialCached(certcol.Cast<X509Certificate2>());
            return cred;
        }

        /// <summary>
        /// Returns the plain text when the handle yields it. Otherwise it returns null if canbenull
        /// is set, or throws NotSupportedException.
        /// </summary>
        string GetPasswordPlainText(IPasswordHandle hpwd, bool canbenull = false)
        {
            bool passwordvalid = false;
            string passwordplain = null;
            if ((hpwd != null) && hpwd.GetPlainText(out passwordplain))
                passwordvalid = true;
            if (!passwordvalid && !canbenull)
                throw new System.NotSupportedException("E4661-11: password unavailable.");
            return passwordplain;
        }

        // ----------------------------------------------------------------------------------------------------
        //                                          EXTENSION ISecurityTransfer
        // ----------------------------------------------------------------------------------------------------
        async Task<byte[]> ISecurityTransfer.Export(ISecurityContext context, SecurityExportParameters parameters)
        {
            byte[] result;
            // Only PfxSecurityCredential contexts can be exported. Null gives
            // ArgumentNullException, and null parameters are replaced with defaults.
            if (context is PfxSecurityCredential cred)
            {
                parameters = parameters ?? new SecurityExportParameters();
                result = await cred.ExportForTransfer(parameters);
            }
            else if (context == null)
                throw new System.ArgumentNullException(nameof(context));
            else
                throw new System.ArgumentException("E4586-08: credential argument [" + context?.ToString() + "] was not supported.");

            return result;
        }

        Task<ISecurityContext> ISecurityTransfer.Import(SecurityImportParameters parameters)
        {
            // Load runs synchronously, so its ApplicationException is thrown directly to the
            // caller rather than stored in the returned task.
            var res = this.Load(parameters.Content, parameters.Password, true);
            return Task.FromResult(res);
        }

        // ----------------------------------------------------------------------------------------------------
        //                                           EXTENSION ICertificateTrustManager
        // ----------------------------------------------------------------------------------------------------
        ICertificateCache ICertificateTrustManager.Cache => this.TrustedRootsManager.Cache;
        /// <summary>
        /// Forwards to the shared root manager, like the other explicit trust members, so
        /// TrustedRoots plays no part in these answers.
        /// </summary>
        IEnumerable<X509Certificate2> ICertificateTrustManager.TryGetRootCertificate(X500DistinguishedName dn) => this.TrustedRootsManager.TryGetRootCertificate(dn);
        bool ICertificateTrustManager.IsRootCertificate(X509Certificate2 cert) => this.TrustedRootsManager.IsRootCertificate(cert);
        IEnumerable<X509Certificate2> ICertificateTrustManager.RootCertificates => this.TrustedRootsManager.RootCertificates;
    }
}
