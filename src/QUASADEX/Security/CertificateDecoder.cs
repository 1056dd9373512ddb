/*
 * Turns an argument into a principal handle by narrowing it step by step. A principal handle is
 * returned as it is, a certificate is validated into a principal, and anything else goes to the
 * subclass's DecodeCertificate. Validation loads the certificate through the acting principal when
 * there is one, or otherwise through a load command on the context's target using the optional key
 * store.
 */
using Common;
using Security;

using QUASADEX;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;

namespace QUASADEX.Security
{
	public abstract class CertificateDecoder
	{
		public abstract ICertificate DecodeCertificate(IExecutionContext ec, object argument);

		public IPrincipalHandle DecodePrincipal(IExecutionContext ec, object argument, IKeyStoreHandle ks = null)
		{
			// Loops until a step yields a principal handle. A null argument matches neither type
			// test and is passed to DecodeCertificate.
			while (true)
			{
				if (argument is IPrincipalHandle)
				{
					return (IPrincipalHandle)argument;
				}
				else
				if (argument is ICertificate)
				{
					argument = ValidateCertificate(ec, (ICertificate)argument, ks);
				}
				else
				{
					argument = DecodeCertificate(ec, argument);
				}
			}
		}

		protected IPrincipalHandle ValidateCertificate(IExecutionContext ec, ICertificate certificate, IKeyStoreHandle ks = null)
		{
			IPrincipalHandle loadp;

			IPrincipalHandle actormaybe = ec.GetActingPrincipal();

			if (actormaybe != null)
			{
				loadp = actormaybe.LoadCertificate(ec, certificate);
			}
			else
			{
				var lc = new QUASADEX.Commands.Security.CertificateLoadCommand();
				lc.Certificate = certificate;
				lc.KeyStore = ks;

				ec.Target.ExecuteExtract<IPrincipalHandle>(out loadp, lc, null);
			}

			return loadp;
		}
	}
}
