/*
 * Writes authority reports to the application log instead of storing them. Publish reports are
 * formatted as a status entry that carries the certificate's debug text and its parsed BER
 * structure. Other report types only get a forwarded notice. Report catches every exception and
 * logs it at debug level, so a formatting failure never reaches the reporting authority.
 */
using System;
using System.Text;

using Security;
using Security.Interfaces.Authentication;
using Security.Interfaces.KeyStores;

using Serialization.BER;

using Common;

using QUASADEX.Extensions;
using QUASADEX.Commands;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Factory;
using QUASADEX.StereoTypes.Managers;
using QUASADEX.Commands.Security.Report;

namespace QUASADEX.Security.Authority
{
	class AuthorityLogRedirectHandle : AuthorityLogHandle, IAuthorityLogRedirectHandle
	{
		public AuthorityLogRedirectHandle (IExecutionTarget et) : base (et) {}

		public override StereoType GetKind() => new RedirectAuthorityLogStereoType();

		public override void Report (IAuthorityHandle sender, AuthorityReport argument)
		{
			// A failure such as certificate bytes that do not parse is logged and swallowed, not
			// rethrown.
			try
			{
				if (argument is AuthorityPublishReport)
				{
					ReportAuthorityPublish (sender, (AuthorityPublishReport)argument);
				}
				else
				{
					Log.Forward ($"E2177-09: authority [{sender}] report [{argument.GetType().Name}] was not converted.");
				}
			}
			catch (Exception exc)
			{
				Log.Debug ($"E2197-22: {"AuthorityLogRedirectHandle".SQLIDQuote()} report formatting failed:\n" + exc.ToSummaryString());
			}
		}

		private void ReportAuthorityPublish (IAuthorityHandle sender, AuthorityPublishReport argument)
		{
			var c = argument.Principal.Certificate;
			// The raw certificate bytes are parsed as BER only so that their structure can be
			// pretty-printed into the log entry.
			var node = BERNode.Parse (c.GetBytes());
			Log.CreateStatus().WithHeader ($"M2197-21: authority [{sender}] certificate " +
				$"{((AuthorityCertificateReport)argument).AuthenticatedName.Quote()} " +
				$"key {Common.DigestFormatter.To7String (argument.KeyIdentifier)} " +
				$"published on {argument.CatalogURI.Quote()}.").WithData (c.ToDebugString()).WithData (node.ToPrettyString()).Submit();
		}
	}
}
