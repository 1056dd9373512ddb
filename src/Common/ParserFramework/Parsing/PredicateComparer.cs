/*
 * Picks, among candidate types, the one nearest to the lookahead's runtime type along its
 * base-class chain, and returns that candidate's index.
 */
using System;


namespace Common.ParserFramework.Parsing
{
    internal static class PredicateComparer
    {
        public static int ComparePredicates(object lookahead, params Type[] types)
        {
            Type? t = lookahead.GetType();
            var len = types.Length;
            object[] dist = new object[len]; // distances - lists are small - index search is preferred
            int distance = 0;

            // Only exact type matches on the base-class chain count, so interfaces are never
            // found; e.g. a lookahead of type B deriving from A, with types [A, B], gives
            // distances 1 and 0, so 1 is returned.
            while (t != null)
            {
                for (int i = 0; i < len; i++)
                {
                    if (dist[i] == null && t == types[i])
                    {
                        dist[i] = distance;
                    }
                }
                t = t.BaseType;
                distance++;
            }
            int minimalidi = int.MaxValue;
            int selectedi = 0;

            // Ties keep the lower index, and if no candidate matches at all, 0 is returned.
            for (int i = 0; i < len; i++)
            {
                if (dist[i] != null)
                {
                    int d = (int)dist[i];
                    if (d < minimalidi)
                    {
                        minimalidi = d;
                        selectedi = i;
                    }
                }
            }

            return selectedi;
        }
    }
}
