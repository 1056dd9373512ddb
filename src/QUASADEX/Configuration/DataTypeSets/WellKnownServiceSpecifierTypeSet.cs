using System;
using System.Collections.Generic;

namespace QUASADEX.Configuration.DataTypeSets
{
    using QUASADEX.Commands;
    using QUASADEX.Commands.Identifiers;

    /// <summary>
    /// This type set supports the definition of endpoints and directives that configure servers for various protocols.
    /// </summary>
    public class WellKnownServiceSpecifierTypeSet : Common.ITypeSet
    {
        /// <summary>
        /// Every call returns the same static array, so callers share one instance.
        /// </summary>
        public IEnumerable<Type> GetTypes()
        {
            return _types;
        }

        /// <summary>
        /// Service-specifier types that are registered together, including the base
        /// ServiceSpecifier.
        /// </summary>
        private static readonly Type[] _types = new Type[]
        {
            typeof(ServiceSpecifier), 
            typeof(SmtpExchangerServiceSpecifier), 
            typeof(SmtpRelayServiceSpecifier), 
            typeof(Pop3ServiceSpecifier),
            typeof(ImapServiceSpecifier),
            typeof(SshServiceSpecifier)
        };
    }
}
