/*
 * Service bind command: DOMAIN, HOST or ALL picks a Location specifier, then a ServiceLocator is
 * parsed into RedirectToLocator.
 */
using QUASADEX.Commands.Identity;
using Common;

namespace QUASADEX.Commands.Network
{
    [SyntaxSpecification(@"
        (
            DOMAIN general-string . SetDomainName($) .
        |
            HOST general-string . SetHostName($) .
        |
            ALL . SetAnyDomain() .
        )
        ServiceLocator . RedirectToLocator = $ .
    ")]
    public class NetworkServiceBindCommand : NetworkCommand, ICommandWithResult
    {
		private void SetDomainName(string name) => Location = new InternetDomainSpecifier(name);

		private void SetHostName(string name) => Location = new DnsHostSpecifier(name);

		private void SetAnyDomain() => Location = new AnyDomainSpecifier();

		#region - - - - - - - - - - Matched by Syntax - - - - - - - - - 

		/// <summary>
		/// Each setter replaces Location, so it holds the last specifier set, or null if none ran.
		/// </summary>
		public object Location = null;

        public ServiceLocator RedirectToLocator;
		#endregion
	}
}
