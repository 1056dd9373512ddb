/*
 * Mutable fields naming a signer by common name, user name and key identifier.
 */
using System;

namespace Security.Context
{
    public class SignerReference
    {
        public String CommonName;
        public String UserName;
        public String KeyIdentifier;
    }
}
