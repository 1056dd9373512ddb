using System;
using Common;
using Communication.Interfaces;
using QUASADEX.Interfaces;
using Security;
using Security.ECIC;

namespace QUASADEX.Security
{
	/// <summary>
	/// Basic check of session authentication data: the authenticated name must be a qualified
	/// name, and a certificate that comes with the data must be valid and name the same principal
	/// and key. The name is known only after <see cref="Accept"/> returned true.
	/// </summary>
	public class AuthenticationDataValidator : IAuthenticationDataValidator
	{
		public string AuthenticatedName { get; private set; }

		public bool Accept(object argument)
		{
			AuthenticatedName = null;

			var data = argument as IWebSessionAuthenticationData
				?? throw new ArgumentException("E2163-40: authentication data [" + argument + "] was not accepted.");

			if (String.IsNullOrEmpty(data.UPN) || !data.UPN.IsQualifiedName())
			{
				throw new ArgumentException("E2163-41: authentication data name " + data.UPN.Quote() + " is not a qualified name.");
			}

			if (data.Certificate != null)
			{
				var certificate = (ICertificate)new ECICertificateFactory().Load(data.Certificate);

				if (!certificate.IsValid)
				{
					throw new ArgumentException("E2163-42: authentication data certificate " + certificate.UPN.Quote() + " is not valid.");
				}
				if (!String.Equals(certificate.UPN, data.UPN, StringComparison.OrdinalIgnoreCase))
				{
					throw new ArgumentException("E2163-43: authentication data certificate " + certificate.UPN.Quote() + " does not name " + data.UPN.Quote() + ".");
				}
				if (data.KeyID != null && certificate.KeyID != data.KeyID)
				{
					throw new ArgumentException("E2163-44: authentication data certificate key does not match key " + data.KeyID + ".");
				}
			}

			AuthenticatedName = data.UPN;
			return true;
		}
	}
}
