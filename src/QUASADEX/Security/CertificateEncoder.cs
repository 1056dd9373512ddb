/*
 * Wraps a certificate's encoded bytes in a binary content specifier, tagged with a content type
 * chosen by the certificate's interface. Only ECI certificates are handled; any other kind throws
 * NotImplementedException.
 */
using System;
using Common;
using QUASADEX.Commands;
using QUASADEX.Interfaces;
using QUASADEX.ContentTypes;
using QUASADEX.ContentTypes.Security;
using QUASADEX.Commands.Content.Specifiers;
using Security;
using Security.Interfaces.Certificates;

namespace QUASADEX.Security
{
	internal class CertificateEncoder
	{
		public ContentSpecifier EncodeCertificate(ICertificate certificate)
		{
			BinaryContentSpecifier spec = new BinaryContentSpecifier();

			spec.Data = (certificate.GetBytes());

			if (certificate is global::Security.Interfaces.Certificates.IECICertificate)
			{
				spec.ContentType = new ECICertificateContentType();
			}
			else
			{
				throw new NotImplementedException("Error E2060-20: certificate [" + certificate + "] unknown content type.");
			}

			return spec;
		}
	}
}
