/*
 * Carries the content, identity and catalog destination of a DNS zone publish. Each clause is
 * optional, and a repeat replaces the earlier value.
 */
using DORLERIA;
using Common;
using QUASADEX.RuntimeTypes;

namespace QUASADEX.Commands.Server
{
    [SyntaxSpecification(@"
        {
            ContentSpecifier . Argument = $ .
        |
            AS IdentitySpecifier . Actor = $ .
        |
            ON CatalogSpecifier . Destination = $ .
        }
    ")]
    public class DnsZonePublishCommand : ServerCommand
	{
		public object Actor;

		public object Argument;

		public object Destination;
	}
}
