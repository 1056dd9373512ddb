/*
 * Defines the router level hierarchy: an empty abstract base with client, intermediate and gateway
 * subclasses. The subclasses carry no data and are each marked for the syntax parser.
 */
using Common;
using QUASADEX.Language.Syntax;

namespace QUASADEX.Commands.Routing
	{
	public abstract class RouterLevel
	{
	}

/// <summary>
/// Represents the router level configuration specificaiton.
/// </summary>
[SyntaxSpecification]
    public  class ClientRouterLevel: RouterLevel
        {
        }

[SyntaxSpecification]
    public class IntermediateRouterLevel : RouterLevel
        {
        }

	[SyntaxSpecification]
    public class GatewayRouterLevel : RouterLevel
        {
        }
	}
