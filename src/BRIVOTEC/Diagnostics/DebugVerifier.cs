/*
 * Provides a check that runs only in builds with DEBUG defined. A failed check is logged first and
 * then stops the caller with a VerificationException.
 */
#region BRIVOTEC.Common/CubeNetDebug.cs
using System.Diagnostics;

using Common;

namespace BRIVOTEC.Diagnostics
{
    using System;

    public static class DebugVerifier
    {
        /// <summary>
        /// Conditional removes every call when the calling code is compiled without DEBUG, and the
        /// arguments are not evaluated then.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Assert(
            bool expression,
            string notice = null)
        {
            if (!expression)
            {
                // The error is logged before the throw, so it is recorded even if a caller catches
                // the exception.
                Log
                    .CreateError()
                    .WithHeader($"E3967-06: verifier assertion failed: {notice}")
                    .WithStackTrace()
                    .Submit();

                // If notice is null, the message ends with "failed."; otherwise it ends with ": "
                // followed by the notice.
                throw new VerificationException(
                    $"E3967-06: verifier assertion failed{(notice != null ? $": {notice}" : ".")}");
            }
        }
    }

    public class VerificationException : Exception
    {
        public VerificationException(string message) : base(message)
        {
        }
    }

}
#endregion
