/*
 * Builds and checks a certificate chain under settable ChainOptions: Build returns a bool, and the
 * chain, its validity and its status flags are read as properties.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace DORLERIA.Security
{
    public interface IChainValidator
    {
        /// <summary>
        /// The most recently generated certificaiton chain.
        /// </summary>
        X509Certificate2[] CertificateChain
        {
            get;
        }

        bool   IsValid {get;}

        ChainOptions         Options {get;set;}

        IEnumerable<X509ChainStatusFlags> Status {get;}

        bool   Build();
    }
}
