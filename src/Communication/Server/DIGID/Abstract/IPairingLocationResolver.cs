/*
 * Contract for a resolver that supplies an inviter along with the common provider names, service
 * locators and provider proposals that a pairing handle can apply.
 */
using QUASADEX.Commands;
using Communication.Server.DIGID.Commands;
using System.Collections.Generic;

namespace Communication.Server.DIGID.Abstract
{
	public interface IPairingLocationResolver
	{
		IEnumerable<string> CommonProviders { get; }
		OpenIdentityInvitation Inviter { get; }
		IEnumerable<ServiceLocator> Locators { get; }
		IEnumerable<OpenIdentityProviderProposal> Providers { get; }
	}
}
