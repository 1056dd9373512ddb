/*
 * Abstract base for configuration parameter identifiers, each carrying a Name string.
 */
using QUASADEX.RuntimeTypes;
using QUASADEX.Language.Syntax;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Platform
{
    public abstract class ConfigurationParameterIdentifier 
    {
        public string Name;
    }
}
