/*
 * Carries a single set of productions recorded as visited.
 */
namespace Common.ParserFramework.Syntax
{
    using System.Collections.Generic;

    class OptionalSearch
    {
        public readonly HashSet<Production> Visited = new HashSet<Production>();
    }
}
