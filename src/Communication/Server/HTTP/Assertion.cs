/*
 * Throws ApplicationException with the given message, or a default coded message, whenever a
 * checked condition is false.
 */
using System;

namespace Communication.Server.HTTP
{
    internal static class Assertion
    {
        public static void Check(bool condition, string message = null)
        {
            if (false == condition)
                throw new ApplicationException(message ?? "E5262-07: assertion error.");
        }
    }
}
