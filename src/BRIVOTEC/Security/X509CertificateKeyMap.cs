using Common;
using BRIVOTEC.Security.Abstract;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace BRIVOTEC.Security
{
    /// <summary>
    /// Provides a basic key map.
    /// </summary>
    public class X509CertificateKeyMap :
        ICertificateKeyMap
    {
        /// <summary>
        /// Holds every certificate seen for one key identifier, keyed by thumbprint; the first one
        /// added stays the one returned by lookup.
        /// </summary>
        private class Entry
        {
            public Entry(string keyid)
            {
                _certificates = new Dictionary<string, X509Certificate2>();
            }

            private readonly Dictionary<string, X509Certificate2> _certificates;

            public X509Certificate2 Certificate { get; private set; }

            public bool AddCertificate(X509Certificate2 cert)
            {
                bool wasadded = false;
                var thumbprint = cert.GetCertHashString();
                lock (_certificates)
                {
                    // Adding the same thumbprint again replaces the stored copy but never changes
                    // the chosen certificate.
                    _certificates[thumbprint] = cert;
                    if (null == Certificate)
                    {
                        Certificate = cert;
                        // True only for the first certificate under this identifier, so a later
                        // certificate for the same key reports not inserted.
                        wasadded = true;
                    }
                }
                return wasadded;
            }
        }

        private readonly Dictionary<string, Entry> _entries;

        public X509CertificateKeyMap()
        {
            _entries = new Dictionary<string, Entry>();
        }

        /// <summary>
        /// Lookup a certificate from the map.
        /// </summary>
        /// <param name="keyid">The key identifier of the certificate.</param>
        /// <returns>Returns the matching certificate, if found.</returns>
        public X509Certificate2 Lookup(string keyid)
        {
            // Returns null for an unknown identifier without creating an entry.
            return GetEntry(keyid)?.Certificate;
        }

        /// <summary>
        /// Insert a certificate into the map.
        /// </summary>
        /// <param name="cert">The certificate to be added.</param>
        /// <returns>Returns whether or not the certificate was inserted.</returns>
        public bool Insert(X509Certificate2 cert)
        {
            var keyid = CubeNetSecurityConverter.GetKeyIdentifier(cert).ToBase32();
            return GetEntry(keyid, true).AddCertificate(cert);
        }

        private Entry GetEntry(string keyid, bool createif = false)
        {
            Entry result;
            lock (_entries)
            {
                // Creation happens inside the same lock as the lookup, so two inserts for one new
                // identifier share a single entry.
                if (!_entries.TryGetValue(keyid, out result) && createif)
                {
                    result = new Entry(keyid);
                    _entries.Add(keyid, result);
                }
            }
            return result;
        }
    }
}
