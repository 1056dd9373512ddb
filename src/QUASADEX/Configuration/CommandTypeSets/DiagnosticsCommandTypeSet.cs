/*
 * Exposes just the two trace-flag commands as a fixed ITypeSet, returning the same static array on
 * every GetTypes call.
 */
using System;
using System.Collections.Generic;

using Common;

using QUASADEX.Commands.Logging;

namespace QUASADEX.Configuration.CommandTypeSets
{
    public class DiagnosticsCommandTypeSet : ITypeSet
    {
        public IEnumerable<Type> GetTypes() => _types;

        static readonly Type[] _types = new Type[]
        {
            typeof(TraceFlagsListCommand),
            typeof(TraceFlagsControlCommand),
        };
    }
}
