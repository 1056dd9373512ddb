/*
 * Enumerates chain paths breadth first. Starting from the leaf, each path is extended by every
 * issuer the store reports for its last certificate, until that certificate is self-signed, so
 * results come back shortest first. A path whose last certificate has no issuer in the store is
 * dropped.
 */
using DORLERIA.Security.Abstract;
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace DORLERIA.Security.Chain
{
    public class PathBuilder
    {
        private readonly ICertificateStore _store;

        public PathBuilder(ICertificateStore store)
        {
            _store = store;
        }

        public List<List<X509Certificate2>> BuildPaths(
            X509Certificate2 leaf,
            ChainPolicy policy)
        {
            var results = new List<List<X509Certificate2>>();
            var queue = new Queue<List<X509Certificate2>>();
            queue.Enqueue(new List<X509Certificate2> { leaf });

            while (queue.Count > 0)
            {
                var path = queue.Dequeue();
                var current = path.Last();

                // reached trust root
                if (IsSelfSigned(current))
                {
                    results.Add(path);
                    continue;
                }

                // find issuer
                var issuers = _store.FindIssuers(current).ToList();

                // Candidates already on the path are skipped, which keeps cross-certified loops
                // from growing a path forever and lets the queue drain.
                foreach (var issuerCandidate in issuers)
                {
                    // LOOP PREVENTION — skip if already seen
                    if (path.Contains(issuerCandidate))
                        continue;

                    // Each branch gets its own copy, so sibling paths never share a list.
                    var newPath = new List<X509Certificate2>(path) { issuerCandidate };

                    queue.Enqueue(newPath);
                }
            }

            return results;
        }

        private bool IsSelfSigned(X509Certificate2 cert)
        {
            // Self-signed here means identical Subject and Issuer strings; no signature is checked
            // at this point.
            return cert.Subject == cert.Issuer;
        }
    }
}
