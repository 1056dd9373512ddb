using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Serialization.BER;
using Security.Interfaces.Certificates;
using Security.Methods;
using Security.X500;
using Security.Converters;
using Security.Exceptions;
using Common;

namespace Security.X509
{
	/// <summary>
	/// This class is used for the generation of a certificate-to-be-signed, and can
	/// _only_ export proper data when all required fields are filled.
	/// </summary>
	public class ToBeSigned : ICanBeSigned
	{
		private List<ICertificateExtension> _extensions;
		public int? Version { get; set; }
		public byte[] SerialNumber { get; set; }
		public SignatureMethod SignatureAlgorithm { get; set; }
		public DistinguishedName Issuer { get; set; }
		public DateTime? NotBefore { get; set; }
		public DateTime? NotAfter { get; set; }
		public DistinguishedName Subject { get; set; }
		public PublicKeyInfo KeyInfo { get; set; }
		public IList<ICertificateExtension> Extensions { get { return this._extensions as IList<ICertificateExtension>; } }
		public string KeyID { get { return GetKeyIdentifier(); } }

		/// <summary>
		/// Version 2 is the encoded value for an X.509 v3 certificate, which extensions [3]
		/// require.
		/// </summary>
		public ToBeSigned()
		{
			_extensions = new List<ICertificateExtension>();
			Version = 2;
		}

		byte[] ICanBeSigned.Content {
			get {
				// Serialising validates first, so reading the content throws while any required
				// property is unset.
				return ToNode().GetOuterBytes();
			}
		}

		/// <summary>
		/// Verifies all settings and throws an exception if something isn't right.
		/// </summary>
		public void Validate()
		{
			var issues = new List<Exception>();

			// Every public property with a setter is required, including those added by derived
			// classes; getter-only Extensions and KeyID are exempt.
			foreach (var item in GetType().GetProperties()) {
				if (null == item.SetMethod) {
					continue;
				}

				var val = item.GetValue(this);

				if (val == null) {
					issues.Add(new CertificateElementMissingException("certificate property " + item.Name.Quote() + " is not set."));
				}
			}

			// All missing properties are collected first, then reported together in one
			// AggregateException.
			if (issues.Any()) {
				throw new AggregateException("certificate validation failed.", issues);
			}
		}

		/// <summary>
		/// Encode the certificate to ASN.1 representation, validating basic data along the way.
		/// </summary>
		/// <returns>The encoded node tree.</returns>
		/// <seealso cref="Validate"/>
		public BERNode ToNode()
		{
			Validate();
			
			// Children follow TBSCertificate field order: version [0], serial, signature, issuer,
			// validity, subject, SPKI, extensions [3].
			var rv = BERNode.CreateSequence();
			
			rv.Nodes.Add(BERNode.CreateContextSpecific(0, BERNode.CreateSignedInteger(Version.Value)));
			rv.Nodes.Add(BERNode.CreateUnsignedInteger(SerialNumber));
			rv.Nodes.Add(new AlgorithmConverter().ConvertToAlgorithmIdentifier(this.SignatureAlgorithm));
			rv.Nodes.Add(this.Issuer.ToNode());

			var validity = BERNode.CreateSequence();

			validity.Nodes.Add(BERNode.CreateUTCTime(this.NotBefore.Value));
			validity.Nodes.Add(BERNode.CreateUTCTime(this.NotAfter.Value));
			rv.Nodes.Add(validity);
			rv.Nodes.Add(this.Subject.ToNode());
			rv.Nodes.Add(this.KeyInfo.ToNode());
			
			// The extensions wrapper is omitted when the list is empty.
			if (_extensions.Count > 0) {
				var node = BERNode.CreateSequence(this._extensions.Select(e => e.ToNode()).ToArray());
				rv.Nodes.Add(BERNode.CreateContextSpecific(3, node));
			}
			
			return rv;
		}

		protected virtual String GetKeyIdentifier()
		{
			// Base32 of the SHA-1 KeyID; null when no key is set.
			return (null == KeyInfo) ? null : KeyInfo.KeyID.ToBase32();
		}
	}
}
