/*
 * Settings for one chain build: revocation mode (online by default), a five-second URL retrieval
 * timeout, a validation time, extra trust anchors and application-policy OIDs.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace DORLERIA.Security.Chain
{
    public class ChainPolicy
    {
        public RevocationMode RevocationMode { get; set; } = RevocationMode.Online;
        public TimeSpan UrlRetrievalTimeout { get; set; } = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Defaults to the UTC time at which the policy was constructed.
        /// </summary>
        public DateTime ValidationTime { get; set; } = DateTime.UtcNow;
        public List<X509Certificate2> CustomTrustAnchors { get; } = new List<X509Certificate2>();
        public List<Oid> ApplicationPolicies { get; } = new List<Oid>();
    }
}
