/*
 * Holds two attribute name strings, one for accepting common provider delegation and one for an
 * inviter display panel.
 */
using Common;
using QUASADEX;
using Communication.Server.DIGID.Commands;
using Communication.Server.DIGID.Messages;
using Security.OAuth;
using File = System.IO.File;
using Security.Passwords;
using System.IO;
using Communication.Interfaces;
using Newtonsoft.Json;
using QUASADEX.Commands;
using System.Security.Cryptography.X509Certificates;
using Security.Interfaces.Passwords;

namespace Communication.Server.DIGID
{
	static class DigitalIdentityAttributes
	{
		/// <summary>
		/// Being const, these values are compiled into each referencing assembly, so changing them
		/// needs those assemblies rebuilt.
		/// </summary>
		public const string AcceptCommonProviderDelegation = "quasadex:openid:AcceptCommonProviderDelegation";
		public const string InviterDisplayPanel = "quasadex:digid:InviterDisplayPanel";
	}
}
