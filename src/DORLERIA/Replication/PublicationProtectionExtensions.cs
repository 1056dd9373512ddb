/*
 * Fetches the cryptogram named by a CryptogramSource into an IPublicationProtection by trying
 * every listed repository location in turn. A failure at one location is wrapped and collected,
 * and the loop goes on to the next. Success is judged afterwards by the protection's IsAvailable,
 * not by whether errors occurred.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Common;
using DORLERIA.Extensions;
using DORLERIA.Repositories;
using DORLERIA.Security;
using DORLERIA.Security.Data;

namespace DORLERIA.Replication
{
    /// <summary>
    /// Defines additional functionality for protection content sources
    /// to be used by a publication client.
    /// </summary>
    public static class PublicationProtectionExtensions
    {
        public static async Task Pull(this IPublicationProtection pp, CryptogramSource cysource)
        {
            // Both the location list and the content key must be present. Otherwise
            // NotSupportedException is thrown before any pull is tried.
            if (cysource?.Locations is IEnumerable<string> locations && cysource.ContentKey is byte[] contentkey)
            {
                List<Exception> errors = null;
                // Every location is tried even after one succeeds. The wrapped errors carry the
                // location and a short form of the key.
                foreach (var location in locations)
                {
                    try
                    {
                        IRepositoryLocator locator = RepositoryManager.Lookup(location);
                        await pp.Pull(locator, contentkey);
                    }
                    catch (Exception ex)
                    {
                        errors = errors ?? new List<Exception>();
                        ex = new CryptogramRetrievalException("W5000-03: failed to pull cryptogram "
                            + DigestFormatter.To20String(contentkey) + " from " + location.Quote() + ".", ex);
                        errors.Add(ex);
                    }
                }
                // With locations [a, b], if a fails but b makes the cryptogram available, nothing
                // is thrown. If both fail, an AggregateException with two errors is thrown. If
                // nothing failed but the cryptogram is still missing, for example when the list is
                // empty, a single retrieval exception is thrown.
                if (!(pp.IsAvailable))
                {
                    if (errors == null)
                    {
                        throw new CryptogramRetrievalException("E5000-05: cryptogram retrieval failed.");
                    }
                    else
                    {
                        throw new AggregateException(errors);
                    }
                }
            }
            else
            {
                throw new NotSupportedException("E5000-06: key-source was not supplied.");
            }
        }
    }
}
