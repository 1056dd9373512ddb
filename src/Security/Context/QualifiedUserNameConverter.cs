using System;
using System.Text.RegularExpressions;

namespace Security.Context
{
    public static class QualifiedUserNameConverter
    {
        // <summary>Interprets username as qualified with certificate identification.</summary>
        // <param name="argument">The qualified username to parse</param>
        // <returns>A reference to the signature used to qualify the argument.</returns>
        public static SignerReference Parse(String argument)
        {
            // Match throws ArgumentNullException on a null argument, before the format check
            // below.
            var match = QualifiedNameParser.Match(argument);

            if (!match.Success)
                throw new ArgumentException("E4509-25: argument was not a qualified username.");

            var its = new SignerReference();

            its.CommonName = match.Groups[1].Value;
            its.KeyIdentifier = match.Groups[2].Value;
            its.UserName = match.Value;

            return its;
        }

        /// <summary>
        /// Whole string must be name/ID: letters, digits, underscore or dot, one slash, then
        /// uppercase hex-like ID. "alice.b/3F9A" gives CommonName "alice.b", KeyIdentifier "3F9A".
        /// </summary>
        private static readonly Regex QualifiedNameParser = new Regex(@"^([\w\.]+)/([0-9A-Z]+)$");
    }
}
