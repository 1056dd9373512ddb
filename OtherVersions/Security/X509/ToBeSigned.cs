using Common;
using Security.Converters;
using Security.Interfaces.Certificates;
using Security.Methods;
using Security.X500;
using Serialization.BER;
using System.Collections.Generic;
using Security.Exceptions;
using System.Linq;
using System;

namespace Security.X509
{
    /// <summary>
    /// Implementation of an X.509 certificate info part, that is
    /// not limited to only have signature based algorithms.
    /// </summary>
    public class ToBeSigned : ICanBeSigned
    {
        /// <summary>
        /// Backing list for Extensions; created in the constructor and never replaced, so
        /// Extensions never returns null and callers add to it in place.
        /// </summary>
        private List<ICertificateExtension> _extensions;

        #region X.509 Certificate

        /// <summary>
        /// X.509 version number; for this implementation it is version 3.
        /// </summary>
        public int? Version { get; set; }

        /// <summary>
        /// X.509 certificate serial number as octet string.
        /// </summary>
        public byte[] SerialNumber { get; set; }

        /// <summary>
        /// X.509 signature algorithm used by the issuer.
        /// </summary>
        public SignatureMethod SignatureAlgorithm { get; set; }

        /// <summary>
        /// X.509 certificate issuer distinguished name.
        /// </summary>
        public DistinguishedName Issuer { get; set; }

        /// <summary>
        /// X.509 certificate starting time.
        /// </summary>
        public DateTime? NotBefore { get; set; }

        /// <summary>
        /// X.509 certificate expiration time.
        /// </summary>
        public DateTime? NotAfter { get; set; }

        /// <summary>
        /// X.509 certificate subject distinguished name.
        /// </summary>
        public DistinguishedName Subject { get; set; }

        /// <summary>
        /// X.509 subject public key information.
        /// </summary>
        public PublicKeyInfo KeyInfo { get; set; }

        /// <summary>
        /// X.509 certificate extensions.
        /// </summary>
        public IList<ICertificateExtension> Extensions => _extensions;

        #endregion

        #region Extensions

        /// <summary>
        /// Returns the X.509 certificate key identifier.
        /// </summary>
        public string KeyID => GetKeyIdentifier();

        #endregion

        #region Uniform Access

        /// <summary>
        /// The signer reads the full DER encoding of the body from here, so every read runs ToNode
        /// and with it Validate, and throws if any settable property is unset.
        /// </summary>
        byte[] ICanBeSigned.Content => ToNode().GetOuterBytes();

        #endregion

        #region Construction
        /// <summary>
        /// Construct a X.509 certificate info part.
        /// </summary>
        public ToBeSigned()
        {
            // Initialised before Validate runs, so the list is never reported as missing; an empty
            // list simply leaves the extensions field out of the encoding.
            _extensions = new List<ICertificateExtension>();
            //
            // Construct a default value.
            //
            Version = 2; // v3
        }
        #endregion

        #region Public Interface

        /// <summary>
        /// Validates that all necessary attributes have been set.
        /// </summary>
        public void Validate()
        {
            // Collects every missing property before throwing, so one call reports all gaps
            // instead of the first one.
            var aggregate = new List<Exception>();

            // Reflection covers properties of derived types too, so a subclass with a settable
            // property left null also fails validation.
            foreach (var pi in GetType().GetProperties())
            {
                // Computed, read-only properties such as KeyID and Extensions are skipped; only
                // settable ones must be set.
                if (null == pi.SetMethod) continue;

                var value = pi.GetValue(this);
                // Version, NotBefore and NotAfter are nullable so that an unset value shows up
                // here as null.
                if (null == value)
                {
                    var e = new CertificateElementMissingException("certificate property " + pi.Name.Quote() + " is not set.");
                    aggregate.Add(e);
                }
            }
            //
            // If we have aggregated exceptions then throw
            // an aggregated exception.
            //
            if (aggregate.Any())
            {
                throw new System.AggregateException("certificate validation failed.", aggregate);
            }
        }

        /// <summary>
        /// Convert the X.509 certificate information into
        /// a <see cref="BERNode"/> instance.
        /// </summary>
        /// <returns>Constructed <see cref="BERNode"/>s instance.</returns>
        public BERNode ToNode()
        {
            //
            // Forst validate for missing elements, fail if something necessary
            // is missing.
            //
            Validate();
            // Field order follows TBSCertificate: version, serial, signature, issuer, validity,
            // subject, key info, extensions. Readers index into this order, with key info at 6.
            var certificate = BERNode.CreateSequence(); // Certificate, 0
            //
            // Encode the X.509 version.
            //
            certificate.Nodes.Add(
                BERNode.CreateContextSpecific(0, BERNode.CreateSignedInteger(Version.Value))); //  v3
            // 
            // Encode the X.509 certificate serial number.
            //
            certificate.Nodes.Add(
                BERNode.CreateUnsignedInteger(SerialNumber));
            //
            // Encode the X.509 certificate signature algorithm.
            //
            certificate.Nodes.Add(
                new AlgorithmConverter().ConvertToAlgorithmIdentifier(SignatureAlgorithm));
            //
            // Encode the X.509 certificate issuer name.
            //
            certificate.Nodes.Add(
                Issuer.ToNode());
            //
            // Encode the X.509 certificate validity information.
            //
            var validity = BERNode.CreateSequence();
            // UTCTime carries only two year digits, so these dates should stay within the range
            // that format can express.
            validity.Nodes.Add(BERNode.CreateUTCTime(NotBefore.Value));
            validity.Nodes.Add(BERNode.CreateUTCTime(NotAfter.Value));

            certificate.Nodes.Add(validity);
            //
            // Encode the X.509 certificate subject name.
            //
            certificate.Nodes.Add(
                Subject.ToNode());
            //
            // Encode the X.509 certificate subject public key information.
            //
            certificate.Nodes.Add(
                KeyInfo.ToNode());
            //
            // Encode the X.509 certificate extensions only if we have some.
            //
            if (_extensions.Count > 0)
            {
                // Extensions are written in the order they were added.
                var target = _extensions.Select(e => e.ToNode());
                var extensions = BERNode.CreateSequence(target.ToArray());
                // Tag [3] wraps the extension sequence; it is left out entirely when the list is
                // empty rather than written as an empty sequence.
                certificate.Nodes.Add(BERNode.CreateContextSpecific(3, extensions));
            }
            return certificate;
        }

        #endregion

        #region Protected Interface

        /// <summary>
        /// Returns an optional key identifier.
        /// </summary>
        protected virtual string GetKeyIdentifier() => KeyInfo == null ? null : KeyInfo.KeyID.ToBase32();

        #endregion
    }
}
