/*
 * Decides whether a distributed lock request currently holds its lock by paging, in insert-time
 * order, through the lock entries attached to the parent's anchor and content type. The request's
 * own token must appear before any unexpired entry it is incompatible with.
 */
using System;
using System.Threading.Tasks;
using Common;
using QueryRequestCUBE = DRATAVEL.Data.QueryRequest;
using DRATAVEL;
using DRATAVEL.Data;

namespace DORLERIA.Drivers.CUBE.Locking
{
    internal class DistributedLockQuery(DistributedLockRequest parent)
    {
        public DistributedLockRequest Parent { get; } = parent;

        public ICUBE4365Client Client => Parent.Client;

        public override string ToString() => GetType().Name;

        /// <summary>
        /// Calls to this method are removed at compile time unless VERBOSE is defined.
        /// </summary>
        [System.Diagnostics.Conditional("VERBOSE")]
        protected void Trace(bool condition, string message, params object?[] data)
        {
            if (condition)
            {
                Log.CreateDebug()
                .WithHeader("[{0,-30}] {1}", this, message)
                .WithData(data)
                .Submit();
            }
        }
        private QueryRequestCUBE BuildQueryRequest()
        {
            // Requests at most 12 entries per page; IsLockHeld moves After forward to the last
            // insert time seen after each page.
            var query =
            new QueryRequestCUBE
            {
                AnchorKey = Parent.AnchorKey,
                Parameters = new()
                {
                    ContentType = Parent.LockContentType,
                    Direction = QueryDirection.Future,
                    Fetch = 12
                }
            };
            return query;
        }

        /// <summary>
        /// Shared entries ahead let only a non-exclusive request through; an exclusive request
        /// treats every other unexpired entry as blocking.
        /// </summary>
        private bool IsCompatibleMode(string index) =>
            !Parent.Exclusive && index == "S";

        private bool IsEqualToken(byte[] key) =>
            ByteArrayComparer.CompareS(key, Parent.Token) == 0;

        public async Task<bool> IsLockHeld()
        {
            var after = default(DateTime);
            var incompatible = false;
            var now = DateTime.UtcNow;
            var granted = false;
            var index = 0;
            var more = false;

            var query = BuildQueryRequest();

            do
            {
                query.Parameters.After = after;

                var response = await Client.Query(query);

                // Reset for each page; the loop stops when a page returns no attachments, or once
                // a grant or a conflict is decided.
                more = false;
                foreach (var ares in response.Attachments!)
                {
                    more = true;
                    after = ares.InsertTime;

                    // Entries older than MaximumLockLifeTime seconds are skipped, e.g. with a
                    // lifetime of 30, an entry inserted 40 seconds before now is ignored.
                    if (ares.InsertTime.AddSeconds(Parent.MaximumLockLifeTime) < now)
                    {
                        // expired.
                    }
                    else if (IsEqualToken(ares.ContentKey))
                    {
                        granted = true;
                        break;
                    }
                    else if (IsCompatibleMode(ares.ContentIndex)) // Compatible signal 
                    {
                        index++; // allow n compatible but not expired lock request.
                    }
                    else
                    {
                        incompatible = true;
                        break;
                    }
                }
            } while (!(granted || incompatible) && more);
            // False both when a conflicting entry precedes the token and when the token is never
            // found.
            return granted;
        }
    }
}
