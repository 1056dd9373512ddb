using System.IO;
using System.Linq;
using System.Reflection;

namespace Common
{
    /// <summary>
    /// Checks of the forms of names: identifiers, dashed strings, host, email and file names,
    /// display and assembly names, base32 identifiers. Null is no valid name.
    /// </summary>
    public static class NameValidation
    {
        /// <summary>
        /// A letter or underscore, then letters, digits and underscores.
        /// </summary>
        public static bool ValidateIdentifier(this string name)
        {
            return !string.IsNullOrEmpty(name) && (char.IsLetter(name[0]) || name[0] == '_') && name.All(c => char.IsLetterOrDigit(c) || c == '_');
        }

        /// <summary>
        /// Identifiers joined by dashes, as in key-store-1.
        /// </summary>
        public static bool ValidateDashedString(this string name)
        {
            return !string.IsNullOrEmpty(name) && name.Split('-').All(p => p.Length > 0 && p.All(c => char.IsLetterOrDigit(c) || c == '_'));
        }

        /// <summary>
        /// A qualified DNS host name: two or more dot separated labels of letters, digits and inner
        /// dashes, each at most 63 characters, 253 in all. A single label such as localhost is none.
        /// </summary>
        public static bool ValidateHostName(this string name)
        {
            if (string.IsNullOrEmpty(name) || name.Length > 253 || !name.Contains("."))
                return false;
            return name.Split('.').All(l => 0 < l.Length && l.Length <= 63 && l[0] != '-' && l[l.Length - 1] != '-'
                && l.All(c => c < 128 && (char.IsLetterOrDigit(c) || c == '-')));
        }

        /// <summary>
        /// local@host, the local part of letters, digits and . _ % + -, the host a host name.
        /// </summary>
        public static bool ValidateEmailName(this string name)
        {
            var i = name?.IndexOf('@') ?? -1;
            if (i <= 0 || name.IndexOf('@', i + 1) >= 0)
                return false;
            var local = name.Substring(0, i);
            return local.All(c => c < 128 && (char.IsLetterOrDigit(c) || "._%+-".IndexOf(c) >= 0)) && name.Substring(i + 1).ValidateHostName();
        }

        /// <summary>
        /// A name qualified by its domain: an email name or a host name.
        /// </summary>
        public static bool IsQualifiedName(this string name) => name.ValidateEmailName() || name.ValidateHostName();

        /// <summary>
        /// A file name without directory part and without characters the file system refuses.
        /// </summary>
        public static bool ValidateFileName(this string name)
        {
            return !string.IsNullOrWhiteSpace(name) && name != "." && name != ".." && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// A name to show: not blank, no control characters, no blanks around it.
        /// </summary>
        public static bool ValidateDisplayName(this string name)
        {
            return !string.IsNullOrWhiteSpace(name) && name.Trim() == name && !name.Any(char.IsControl);
        }

        /// <summary>
        /// A full or simple assembly name.
        /// </summary>
        public static bool ValidateAssemblyName(this string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return false;
            try
            {
                return new AssemblyName(name).Name.Split('.').All(ValidateIdentifier);
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public static bool ValidateBase32Identifier(this string name)
        {
            return !string.IsNullOrEmpty(name) && Base32Encoding.TryGetBytes(name, out _);
        }
    }
}
