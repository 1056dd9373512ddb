/*
 * Wraps a keystore provider, together with the locator it was opened with, as a handle owned by an
 * execution target. The constructor fixes a URI built from the locator and the base-class ID.
 * Service requests that the handle cannot answer itself are passed on to the provider.
 * Certificates are read from keys that carry the certificate attribute and decoded with the ECIC
 * factory. GetCertificateForName narrows them by name, an optional key label and an optional
 * authority key prefix to a single result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUASADEX.Comparers;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Trust;
using QUASADEX.Exceptions;
using QUASADEX.Identity;
using QUASADEX.Interfaces;
using QUASADEX.Extensions;
using QUASADEX.Security.Implementation.KeyStoreHandle;
using QUASADEX.StereoTypes;
using Common;
using Common.Tokenization;
using Security;
using Security.Interfaces.Certificates;
using Security.Interfaces.KeyStores;
using Security.Interfaces.Principals;
using Security.Interfaces;

namespace QUASADEX.Security
{
    /// <summary>
    /// Implements KeyStoreHandle.
    /// </summary>
    internal sealed class KeyStoreHandle : KeyStoreHandle0Z, IKeyStoreHandle
    {
        public override IKeyStoreProvider Store { get; }

        public override KeyStoreLocator Locator { get; }

        public override Type Implementation => Store.GetType();

        public override string URI { get; }

        public KeyStoreHandle(IExecutionTarget et, IKeyStoreProvider store, KeyStoreLocator locator) 
            : base(et)
        {
            Store = store ?? throw new ArgumentNullException();

            Locator = locator ?? throw new ArgumentNullException();

            // This must come after the Locator assignment because BuildKeyStoreURI reads Locator
            // as well as ID.
            URI = BuildKeyStoreURI();
        }

		/// <summary>
		/// Joins the segments with colons. For a Kind of type DeviceKeyStoreSpecifier and a
		/// Location string "main", the result is
		/// quasadex:security:ks:DeviceKeyStoreSpecifier:main:&lt;ID&gt;. A null Kind or a
		/// non-string Location drops that segment.
		/// </summary>
		private string BuildKeyStoreURI()
		{
            var path = new List<string>();

            path.Add("quasadex:security:ks");

            if (Locator.Kind != null)
            {
                path.Add(Locator.Kind.GetType().Name);
            }

            if (Locator.Location is string l)
            {
                path.Add(l);
            }

            path.Add(ID.ToString());

			return path.ToSeparatorList(":");
        }

        public override string ToString() => GetType().Name + "(" + new []{Store.GetType().Name, ID.ToString(), Locator.Name }.ToSeparatorList() + ")";

        protected override object BuildDisplayName() => Locator != null ? "KeyStoreHandle(" + Locator.Kind?.GetType().Name + ", " + Locator.Name + ")" : ToString();

        public override StereoType GetKind() => new KeyStoreStereoType();

        /// <summary>
        /// A type that this handle implements, such as IKeyStoreHandle, returns the handle itself.
        /// Any other type is asked of the provider, so the provider decides what an unknown service
        /// yields.
        /// </summary>
        public override object GetService(Type type)
        {
            if (type.IsAssignableFrom(GetType()))
            {
                return this;
            }

            return Store.GetService(type);
        }

        public ISecurityProtocolTerminal CreateAnonymousProtocol(string subscribername = null)
        {
            // The protocol is built over this handle, and the SubscriberName parameter is set even
            // when the argument is null.
            var pt = new global::Security.ECAP.ECAProtocolFactory().CreateAnonymous(this);

            pt.SetParameter("SubscriberName", subscribername);

            return pt;
        }

        public ISecurityPrincipal LoadCertificate(byte[] cert, object context) => Target.LoadCertificate(cert, this);

        public ISecurityPrincipal InstallCertificate(byte[] cert, Key alpha, byte[] s) => new CertificateApplicator().InstallCertificate(this, cert, alpha, s);

        /// <summary>
        /// Always throws NotSupportedException, as do RegisterCertificate and DeleteCertificate,
        /// while InvalidateCertificates does nothing.
        /// </summary>
        public ICertificate ValidateCertificate(ICertificate c)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds a new array on every call. Each key with the certificate attribute adds one
        /// certificate decoded from that attribute's bytes, in the order the store lists the keys.
        /// A store without such keys yields an empty array.
        /// </summary>
        public override ICertificate[] GetCertificates()
        {
            var certificates = new List<ICertificate>();

            foreach (var key in Store.GetService<IKeyStoreInfo>().GetKeysWithAttribute(KeyAttribute.Certificate))
            {
                var b = Store.GetService<IKeyStoreAttributes>().GetKeyAttribute(key, KeyAttribute.Certificate);

                certificates.Add(new global::Security.ECIC.ECICertificateFactory().Load(b));
            }

            return certificates.ToArray();
        }

        public void RegisterCertificate(ICertificate certificate, object source)
        {
            throw new NotSupportedException();
        }

        public void InvalidateCertificates()
        {
        }

        public void DeleteCertificate(ICertificate certificate)
        {
            throw new NotSupportedException();
        }

        public ICertificate GetCertificateForName(IExecutionContext ec, Commands.Identity.IdentityLocator locator)
        {
            string keylabel = null;

            var name = Common.ObjectFactory.GetService<Interfaces.Converter.IExpressionConverter>().ConvertToString(ec, locator.Name);

            IEnumerable<ICertificate> certs = GetCertificates();

            // Matches the UPN without regard to case. The query is deferred, so every later
            // enumeration below runs it again over the same array.
            certs = certs.Where(e => e.UPN.Equals(name, StringComparison.InvariantCultureIgnoreCase));

            foreach (var crt in certs)
            {
                // Every UPN match is validated against this handle before the key label filter is
                // applied.
                crt.Validate(this);
            }

            // Only a direct identity locator carries a key label; for any other locator the label
            // filter is skipped.
            if (locator is Commands.Identity.Locators.DirectIdentityLocator d)
            {
                keylabel = d.KeyLabel;
            }

            if (keylabel != null)
            {
                // Keeps the certificates whose public key has the label in this store. This check
                // is also deferred and asks the store again on each enumeration.
                certs = certs.Where(c => Store.GetService<IKeyStoreLoad>().HasLabel(c.GetPublicKey(), keylabel));
            }

            // Zero matches return null and one match returns that certificate. Two or more fall
            // through to the authority selection, which also builds the diagnostic text that is
            // logged at verbose severity.
            var count = certs.Count();

            if (count == 0)
            {
                return null;
            }

            if (count == 1)
            {
                return certs.First();
            }

            var tw = new TokenWriter();

            tw.Write("E2128-04: multiple certificate matches (" + count + ") for " + name.Quote() + ":");

            if (locator.AuthorityKeyIdentifier != null)
            {
                tw.WriteLine();

                tw.Write("- authority key identifier is set: " + locator.AuthorityKeyIdentifier);
            }
            else
            {
                tw.WriteLine();

                tw.Write("- authority key NOT specified.");
            }

            ICertificate best = null;

            // Only ECIC certificates take part, each cast to ICertificateChain, with keys[0] taken
            // as the authority key. A certificate matches when that key's Base32 ID starts with
            // the locator's identifier; for example, ABC matches ABCQ7... A later match replaces
            // an earlier one, so the last match wins.
            foreach (var crt in certs.OfType<IECICertificate>())
            {
                var keys = ((ICertificateChain) crt).GetChainKeys();

                tw.WriteLine();

                tw.Write("- authority " + crt.Chain.First().UPN + "/" + keys[0].ID.To20String());

                // The pattern succeeds only for a non-null string, so without an authority
                // identifier no certificate is marked as matched.
                if (locator.AuthorityKeyIdentifier is string label)
                {
                    // we expect that certificates issued by the authority to begin with the provided authority key ID...

                    if (keys[0].ID.ToBase32().StartsWith(label))
                    {
                        // ... certificate issued by independent CA selected:

                        best = crt;

                        tw.Write(" => matched");
                    }
                }
            }

            // when the specified authority key does not exist,
            // use the last certificate: this is needed to support
            // "root of all subscribers" (i.e. "subscriber authority"),
            // that issues certificates for external CAs:

            if (best == null)
            {
                best = certs.Last();
            }

            Log.CreateDebug().WithSeverity(LogSeverity.Verbose).WithHeader("E2176-08: certificate selected:\n{0}", tw.Text).Submit();

            return best;
        }
    }
}
