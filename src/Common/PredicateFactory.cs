using System;
using System.Linq;

namespace Common
{
    /// <summary>
    /// Builds the predicates that reduction rules match stack items and lookaheads with.
    /// </summary>
    public static class PredicateFactory
    {
        /// <summary>
        /// Matches instances of the type or of a type derived from it.
        /// </summary>
        public static Predicate ClassType(Type type)
        {
            return x => x != null && type.IsInstanceOfType(x);
        }

        public static Predicate ClassTypes(params Type[] types)
        {
            return x => x != null && types.Any(t => t.IsInstanceOfType(x));
        }

        /// <summary>
        /// Matches instances of exactly this type.
        /// </summary>
        public static Predicate ExactType(Type type)
        {
            return x => x != null && x.GetType() == type;
        }

        public static Predicate MatchAny()
        {
            return x => true;
        }
    }
}
