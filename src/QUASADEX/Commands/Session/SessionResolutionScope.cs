/*
 * Declares six empty resolution scope types. Five derive directly from ResolutionScope, while
 * Legacy1777ResolutionScope derives from GlobalResolutionScope, so type checks for a global scope
 * also match it.
 */
using QUASADEX;
using QUASADEX.RuntimeTypes;

namespace QUASADEX.Commands.Session
{
    public class SessionResolutionScope : ResolutionScope
    {
    }

    public class DomainResolutionScope : ResolutionScope
    {
    }

    public class GlobalResolutionScope : ResolutionScope
    {
    }

    public class SuperiorResolutionScope : ResolutionScope
    {
    }

    public class Legacy1736ResolutionScope : ResolutionScope
    {
    }

    public class Legacy1777ResolutionScope : GlobalResolutionScope
    {
    }
}
