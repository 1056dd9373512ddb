/*
 * Implements a principal authority around a wrapped security principal: it validates subscriber
 * names, answers the activation calls and issues implicit certificates. Issue imports the
 * subscriber's key into the principal's key store and starts a certificate there to obtain alpha
 * and r. It then builds a template whose chain holds the authority's own entry followed by the
 * subscriber's entry, encodes the subscriber entry's binding data, and has the key store derive s
 * from that data, r and the CA public key. Any service type this class does not implement is
 * forwarded to the wrapped principal.
 */
using System;
using Security;
using Security.Interfaces;
using Security.Interfaces.KeyStores;
using Security.Interfaces.Authorities;
using Security.Interfaces.Certificates;
using Security.Extensions;
using Security.Exceptions;
using Security.ECIC;
using Security.ECIC.Elements;
using Security.Serialization;
using Common;

namespace Security.Authorities
{
	public class CertificateAuthority : IPrincipalAuthority, IServiceProvider
    {

        private readonly ISecurityPrincipal _authority;

        public CertificateAuthority(ISecurityPrincipal authority)
        {
            // A null principal is rejected here, so the later members use _authority without
            // checking it.
            if (authority == null)
                throw new ArgumentNullException();
            _authority = authority;
        }

        public string ValidateSubscriberName(ISecurityProtocolTerminal context, string name)
        {
            // Returns the name unchanged when it passes email-name validation, and null otherwise;
            // null signals that the name was rejected.
            return NameValidation.ValidateEmailName(name) ? name : null;
        }

        public bool IsActivationRequired(ISecurityProtocolTerminal context, string name)
        {
            return true;
        }

        public object SendActivationCode(ISecurityProtocolTerminal context, string name)
        {
            Log.Debug("[CertificateAuthority] activation {0} requested.", name.Quote());
            return null;
        }

        public bool ValidateActivationCode(ISecurityProtocolTerminal context, string ac)
        {
            Log.Debug("[CertificateAuthority] activation {0} validate.", ac);
            return true;
        }

        public string QueryActivationCode(ISecurityProtocolTerminal context)
        {
            return "123456";
        }

        public ICertificate Issue(ISecurityProtocolTerminal context, string name, Key cckey, out byte[] s)
        {
            var cakey = _authority.GetPublicKey();
            var keystore = _authority.GetService<IECIC>();
            var store = _authority.GetService<IKeyStoreLoad>();
            // cckey is reassigned to the key returned by Import before BeginCertificate runs, so
            // the key store only ever receives a key it has imported.
            cckey = store.Import(cckey);
            Key alpha,r;
            // alpha becomes the subscriber entry's Gamma and r is later passed to
            // IssueCertificate, so both values must come from this single call.
            keystore.BeginCertificate(cckey, out alpha, out r);
            
            // PrepareCertificate puts the authority's own entry first, so the subscriber entry
            // added below becomes the second entry in the chain.
            var cert = this.PrepareCertificate();
            var entry = new ImplicitCertificate { UPN = name, Gamma = alpha.RawData };
            // Constraints are added before the entry is encoded, so they are included in the
            // binding data.
            this.PopulateConstraints(entry);
            cert.AddChainEntry(entry);

            // The binding data is built from the subscriber entry alone, with
            // ConstraintSigners.Both as the signer setting.
            var bindingdata = new ECICBindingDataSerializer().EncodeBindingData(entry, ConstraintSigners.Both);
            // s is the key store's output computed from the binding data, r and the CA public key;
            // it reaches the caller through the out parameter, while the template itself is the
            // return value.
            s = keystore.IssueCertificate(bindingdata, r, cakey);
            return cert;
        }
		
        public void Publish(ISecurityProtocolTerminal context,  byte[] certdata)
        {
            // The bytes are loaded through the wrapped principal with the caller's context; here
            // the result is only logged.
            var certificate = _authority.LoadCertificate(certdata,context);
            Log.Debug("[CertificateAuthority] publish {0}", certificate);
        }

        public object GetService(Type stype)
        {
            // Any type this instance is assignable to, such as IPrincipalAuthority or
            // IServiceProvider, returns this object; every other type is looked up on the wrapped
            // principal.
            if (stype.IsAssignableFrom(GetType())) {
                return this;
            }
            return _authority.GetService(stype);
        }

        /// <summary>
        /// Virtual so that subclasses can change the template; the base version creates a new
        /// template and adds one entry with the authority's UPN and its public key as Gamma.
        /// </summary>
        protected virtual IECICertificateTemplate PrepareCertificate()
        {
                var cert = new ECICertificateFactory().CreateNew();
                var ecert = new ImplicitCertificate();
                ecert.UPN = _authority.Certificate.UPN;
                ecert.Gamma = _authority.GetPublicKey().RawData;
                cert.AddChainEntry(ecert);
                return cert;
        }

        /// <summary>
        /// The base version adds one notice constraint to each issued entry; override it to supply
        /// other constraints.
        /// </summary>
        protected virtual void PopulateConstraints(ImplicitCertificate entry)
        {
            entry.Constraints.Add(new NoticeConstraint { Text = "textual notice" });
        }
    }
}
