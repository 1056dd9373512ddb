/*
 * Extension method that derives a principal name from a distinguished name: the first E attribute,
 * else the first CN, else "alt:" followed by the URI-escaped full name.
 */
using Security.X500;
using System;
using System.Security.Cryptography.X509Certificates;

namespace Security.Converters
{
    public static class DistinguishedNameConverter
    {
        public static String ConvertToPrincipalName (this DistinguishedName dn)
        {
            String upn = null;

            if ((upn = dn.GetFirstOccurenceOf("E")) == null)
            {
                if ((upn = dn.GetFirstOccurenceOf("CN")) == null)
                {
                    upn = "alt:" + Uri.EscapeDataString(dn.ToString());
                }
            }
            return (upn);
        }
    }
}
