/*
 * Releases the lock named by the request's lock token on the target and answers 204. A request
 * without a token gets a 403 DAVException. Errors are recorded for a trace summary and rethrown.
 */
using System;
using Common;
using Communication.Interfaces;
using Communication.Interfaces.DAV;

namespace Communication.Server.DAV.Actions
{
    internal class DAV_UNLOCK : DAVAction
    {
        public DAV_UNLOCK(DAVContext davc)
            : base(davc) {}

        public override void Execute()
        {
            Exception error = null;

            try
            {
                TraceIO("UNLOCK", false, Parameters.ToDebugString(), Parameters.LockToken);

                string key = Parameters.LockToken;

                // Only a missing token is rejected here; an empty or unknown key goes on to the
                // binding.
                if (key == null)
                    throw new DAVException(403, "E4327-22: missing 'Lock-Token' in UNLOCK request.");

                // The binding decides whether the key matches a lock on Info; if it throws, 204 is
                // not set.
                FileSystem.Unlock(Info, key);
                Response.StatusCode = 204;
            }
            catch (Exception error2)
            {
                error = error2;
                
                throw error2.PreserveStackTrace();
            }
            finally
            {
                TraceSummary("UNLOCK", error);
                TraceIO("UNLOCK", true);
            }
        }
    }
}
