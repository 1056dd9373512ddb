/*
 * Lists four security context types in a private static array of Type objects, built once at type
 * initialization.
 */
using System;

namespace Security.Configuration
{
    using Context;

    internal class SECURITY_DALSARO_ComponentTypeSet
    {
        private static readonly Type[] _types =
        {
            typeof(ISecurityContext),
            typeof(SecurityContextExtensions),
            typeof(SignerReference),
            typeof(QualifiedUserNameConverter)
        };
    }
}
