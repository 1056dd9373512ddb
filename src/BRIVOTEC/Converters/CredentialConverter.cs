using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

using BRIVOTEC.Network.Logical;
using BRIVOTEC.Security;
using BRIVOTEC.Security.Data;
using Common.X509;
using Security.P5191;

#region BRIVOTEC.Converters namespace

namespace BRIVOTEC.Converters
{
    /// <summary>
    /// Provides methods to perform conversions between various representations of authentication credentials.
    /// </summary>
    /// <remarks>for ease of integration and portability credentials are stored in a variety of forms including
    /// X509 certificates, P5191 opaque formatted credentials, and the BRIVOTEC CubeNetCertificates.</remarks>
	public static class CredentialConverter
    {
		/// <summary>
		/// Export a CubeNetCertificate as a P5191 opaque credential container.
		/// </summary>
		public static IP5191Credential ExportToP5191(this CubeNetCertificate netcert)
		{
			//  get the public key object from the network certificate
			CubeNetPublicKeyInfo pkinfo = netcert.Subject.PublicKey;
			// The X509EncodedCertificate format carries its material in KeyCertificate; every other format exposes
			// KeyObject, so the P5191 factory receives whichever object holds the key.
			Object pkobj = (pkinfo.Format != CubeNetKeyFormat.X509EncodedCertificate) ? pkinfo.KeyObject : pkinfo.KeyCertificate;
			//  identify the first signature without a public key (this is the self certificate signature)
			Signature signature = netcert.Signatures.Where(s => (s.PublicKey == null)).FirstOrDefault();
			// Without the self signature there is no timestamp or verifier to export, so the
			// conversion fails rather than emitting a credential with blank attributes.
			if(null == signature) {
				throw new ArgumentException("E5195-09: network certificate signature was missing.");
			}
			//  build the attributes for the P5191 certificate serialization
			P5191CredentialAttributes attr = new P5191CredentialAttributes();
			// Only the network name, timestamp and verifier cross into the P5191 attributes; other
			// signatures on the certificate are not exported.
			attr.NetworkName = netcert.Subject.NetworkName;
			attr.Timestamp = signature.TimeCreated;
			attr.Verifier = signature.Verifier;
			//  create the P5191 credential object based on the key and its attributes
			return P5191Factory.CreateCredential(pkobj, attr);
		}
		/// <summary>
		/// Import a P5191 opaque credential container into a CubeNetCertificate.
		/// </summary>
		public static CubeNetCertificate ImportFromP5191(this IP5191Credential credential, ISecurityProvider security = null)
		{
			//  import from a P5191 format to the base CubeNetCertificate format
			P5191CredentialData cred = credential.Export();
			// Only the two X509 encodings are understood; any other credential format raises
			// NotSupportedException.
			Subject subject;
			string name = cred.Attributes.NetworkName;
			// Falls back to the address manager's shared security provider when the caller passes
			// none.
			security = (security ?? NetworkAddressManager.Security);
			switch(cred.Format) {
			case P5191CredentialFormat.X509:
				X509Certificate2 cert509 = new X509Certificate2(cred.EncodedCredential);
				CubeNetPublicKeyInfo pkinfo = security.LoadPublicKey(cert509);
				subject = new Subject(name, pkinfo);
				break;
			case P5191CredentialFormat.PublicKey:
				// This encoding holds a bare public key, which is decoded into a certificate first
				// so the same LoadPublicKey path serves both cases.
				var cert509v = PublicKeySerializer.DecodePublicKey(cred.EncodedCredential);
				pkinfo = security.LoadPublicKey(cert509v);
				subject = new Subject(name, pkinfo);
				break;
			default:
				throw new NotSupportedException();
			}
			//  create the signature structure; P5191 carries no disposition, and the sender signs
			//  its connector certificate as an ordinary one (NetworkAddressManager.CreateCertificate)
			Signature sig = new Signature() {
				TimeCreated = cred.Attributes.Timestamp,
				Verifier = cred.Attributes.Verifier,
				Disposition = CertificateDisposition.Ordinary
			};
			//  create the certificate object and attach the primary signature
			CubeNetCertificate certificate = new CubeNetCertificate() {
				Subject = subject, Signatures = new Signature[] { sig }, Disposition = sig.Disposition
			};
			// The result holds exactly one signature and it carries no public key, so
			// ExportToP5191 finds it again as the self signature.
			return certificate;
		}
    }
}

#endregion
