using Serialization.BER;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Security.X500;
using Security.Converters;

namespace Security.X509
{
    /// <summary>
    /// Derives a user name from a certificate, preferring subject alternative names over the
    /// subject name.
    /// </summary>
    public static class X509ToUserNameConverter
    {
        public static string ExtractUserName(this X509Certificate2 c)
        {
            var candidates = c.GetSubjectAlternateNames().ToList();
            
            // With no SAN entries, the principal name from the subject is used instead.
            if (candidates.Count == 0)
            {
                var dnam = new DistinguishedName(c.SubjectName.RawData);
                candidates.Add(DistinguishedNameConverter.ConvertToPrincipalName(dnam)); // "CN=..."
            }
            // Holds only if the principal name conversion adds nothing; one Add always makes Count
            // 1.
            if (candidates.Count == 0)
            {
                throw new ArgumentException("R5087-17: unable to extract username from X.509 certificate.");
            }
            return candidates.First();
        }
        /// <summary>
        /// Returns the subject alternate name from a <see cref="X509Certificate2"/>. The returned value
        /// is either an email address or a dns name formatted string.
        /// </summary>
        /// <param name="c">Certificate from which the subject alternative names.</param>
        /// <returns>Name as string.</returns>
        public static IEnumerable<string> GetSubjectAlternateNames(this X509Certificate2 c)
        {
            //
            // Don't use the extension type model as we end up in a slow performance then
            // using internal type model.
            //
            foreach (var extension in c.Extensions.Cast<X509Extension>().Where(e => e.Oid.Value == "2.5.29.17"))
            {
                var root = BERNode.Parse(extension.RawData);
                foreach (var node in root.Nodes)
                {
                    // Only context tags 1 and 2 are returned, which is the email and DNS form;
                    // other name kinds are skipped.
                    if (node.Tag == UniversalTags.CS1P)
                    {
                        yield return node.GetUTF8String();
                    }
                    else if (node.Tag == UniversalTags.CS2P)
                    {
                        yield return node.GetUTF8String();
                    }
                }
            }
        }
    }
}
