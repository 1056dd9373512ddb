/*
 * Builds a text listing of the personal (My) certificate store at each location from
 * PfxChainValidator.StoreLocations and writes the whole listing to the trace as one message.
 */
#define xTRACE
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Common;
using DORLERIA.Security;
using DRATAVEL.Setup.Abstract;

namespace DRATAVEL.Setup.Actions
{
	/// <summary>
	/// Action to list certificates installed on the local platform.
	/// </summary>
	class CertificateListing: ConfiguratorAction
	{
		/// <summary>
		/// Perform the action.
		/// </summary>
		protected override Task ExecuteOverride()
		{
			// prepare
			var buffer=new StringBuilder();

			// list each store location
			foreach(var location in PfxChainValidator.StoreLocations) {
				Log.Restraint("R5024-05: try {0} ...", location);
				// Only the My store is listed at each location.
				foreach(var store in new StoreName[] { StoreName.My }) {
					buffer.AppendFormat("  key store {0}/{1}", location, store); buffer.AppendLine();
					try {
						using(var x5s=new X509Store(store, location)) {
							x5s.Open(OpenFlags.ReadOnly);
							// Sorted by subject; each line shows the hash string, a star when a
							// private key is present, and subject and issuer cut to 30 characters
							// in left-aligned 30-wide columns.
							foreach(var cert in x5s.Certificates.Cast<X509Certificate2>().OrderBy(c => c.Subject)) {
								var hash=cert.GetCertHashString();
								buffer.AppendFormat(
									"    {0} {1} {2,-30} {3,-30}",
									 hash, (cert.HasPrivateKey ? "*" : " "),
									 TruncateString(cert.Subject, 30),
									 TruncateString(cert.Issuer, 30)
								);
								buffer.AppendLine();
							}
						}
					}
					catch(Exception ex) {
						// An error for one store is written into the listing and the remaining
						// locations are still listed.
						buffer.AppendLine("E5024-04: key store listing error:\n"+ex.ToSummaryString());
					}
				}
			}
			Trace(true, "M5024-01: platform certificate store listing:\n"+buffer?.ToString());
			return Task.FromResult(0);
		}
		private String TruncateString(String argument, Int32 limit)
		{
			// Strings longer than the limit are cut: a 35-character subject with limit 30 keeps
			// its first 30 characters, shorter ones pass unchanged.
			return (limit<argument.Length ? argument.Substring(0, limit) : argument);
		}
	}
}
