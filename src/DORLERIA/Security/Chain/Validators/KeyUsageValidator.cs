/*
 * Requires every certificate above the leaf that carries a key-usage extension to allow
 * certificate signing; a certificate without the extension passes. NotValidForUsage is added at
 * most once, however many certificates fail.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace DORLERIA.Security.Chain.Validators
{
    public static class KeyUsageValidator
    {
        public static void Validate(List<X509Certificate2> chain, List<X509ChainStatusFlags> status)
        {
            for (int i = 1; i < chain.Count; i++)
            {
                var ext = chain[i].Extensions["2.5.29.15"];

                if (ext is null) continue;

                var usage = new X509KeyUsageExtension(ext, ext.Critical);

                if ((usage.KeyUsages & X509KeyUsageFlags.KeyCertSign) == 0)
                {
                    if (!status.Contains(X509ChainStatusFlags.NotValidForUsage))
                        status.Add(X509ChainStatusFlags.NotValidForUsage);
                }
            }
        }
    }
}
