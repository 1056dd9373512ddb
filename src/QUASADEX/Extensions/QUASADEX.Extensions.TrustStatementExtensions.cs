/*
 * Searches the elements of a trust statement by runtime type, so a match also counts for derived
 * statement types, and stops at the first hit. Contains also requires its predicate to hold, and
 * elements of other types are skipped without calling it.
 */
using static QUASADEX.Converter.CommonConverters;
using QUASADEX.Trust;
using System;

namespace QUASADEX.Extensions
{
    public static class TrustStatementExtensions
    {
        public static bool ContainsClass(this TrustStatement trust, Type classtype)
        {
            foreach (var stmt in trust.GetElements())
            {
                if (classtype.IsAssignableFrom(stmt.GetType())) return true;
            }
            return false;
        }

        public static bool Contains<T>(this TrustStatement trust, System.Func<T, bool> action) where T : TrustStatement
        {
            foreach (var stmt in trust.GetElements())
            {
                if (typeof(T).IsAssignableFrom(stmt.GetType()))
                {
                    if (action((T)stmt)) return true;
                }
            }
            return false;
        }

        public static bool IsAccepted(this ResolutionStatement s) => s is AcceptStatement;

        public static bool IsIndifferent(this ResolutionStatement s) => s is IndifferentStatement;

        /// <summary>
        /// The formatting is done by the shared trust statement converter.
        /// </summary>
        public static string ToDebugString(this TrustStatement trust) => TrustStatementConverter.ToDebugString(trust);
    }
}
