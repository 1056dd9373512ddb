/*
 * Keeps a process-wide cache of RSA private keys, looked up by a key identifier derived from each
 * certificate. RegisterPrivateKey exports a certificate's RSA private parameters into an Entry
 * created on demand. GetPrivateKey rebuilds a fresh RSA object from those parameters for each
 * request. It yields null for a key whose export failed or that was never registered.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;

using Common;
using Common.Logging;

namespace DORLERIA.Security
{
    public class PrivateKeyManager
    {
        public static PrivateKeyManager Instance { get; } = new PrivateKeyManager();

        private static bool ShowWarnings => false;

        /// <summary>
        /// Byte-array keys go through ByteArrayComparer instead of default reference equality; all
        /// access runs through GetEntry, under a lock on this dictionary.
        /// </summary>
        private readonly Dictionary<byte[], Entry>
            _entries = new Dictionary<byte[], Entry>(new ByteArrayComparer());

        private PrivateKeyManager() { }

        public static void RegisterPrivateKey(X509Certificate2 c)
        {
            // A certificate without an RSA private key is only logged, not registered; registering
            // the same identifier again overwrites the parameters of the existing entry.
            if (c.GetRSAPrivateKey() is RSA pvk)
            {
                byte[] keyid = c.GetDORLERIAKeyIdentifier();
                Instance.GetEntry(keyid, true).SetPrivateKey(pvk);
            }
            else
            {
                Log.Warning("W5073-26: private key type not supported.");
            }
        }
        public T GetPrivateKey<T>(byte[] keyid)
            where T : class
        {
            Entry entry = GetEntry(keyid, false);
            return entry?.GetPrivateKey<T>();
        }
        private Entry GetEntry(byte[] keyid, bool createif)
        {
            Entry entry;
            lock (_entries)
            {
                // Lookup and insert run under one lock, so two registrations of one identifier
                // share a single Entry; with createif false, a missing identifier returns null.
                if (!_entries.TryGetValue(keyid, out entry) && createif)
                {
                    entry = new Entry(keyid);
                    _entries.Add(keyid, entry);
                }
            }
            return entry;
        }

        private class Entry
        {
            private readonly byte[] _keyid;
            private RSAParameters _rsaparams;
            private bool _wascached;

            public Entry(byte[] keyid)
            {
                _keyid = keyid;
            }
            /// <summary>
            /// When export fails, for example on a non-exportable key, the exception is swallowed
            /// and, with ShowWarnings false, nothing is logged; any parameters cached earlier stay
            /// in place.
            /// </summary>
            public void SetPrivateKey(RSA pvk)
            {
                try
                {
                    _rsaparams = pvk.ExportParameters(true);
                    _wascached = true;
                }
                catch (Exception x)
                {
                    if (ShowWarnings)
                    {
                        Log.CreateWarning()
                            .WithHeader("W5073-28: PFX private-key was not cached: " + x.Message)
                            .WithExceptionData(x)
                            .Submit();
                    }
                }
            }
            /// <summary>
            /// T must accept an RSA, such as RSA or AsymmetricAlgorithm; for another type such as
            /// DSA the result is null. Each call returns a new RSA instance, which the caller then
            /// owns.
            /// </summary>
            public T GetPrivateKey<T>()
                where T : class
            {
                if (_wascached && typeof(T).IsAssignableFrom(typeof(RSA)))
                {
                    RSA pvk = RSA.Create();
                    pvk.ImportParameters(_rsaparams);
                    return pvk as T;
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
