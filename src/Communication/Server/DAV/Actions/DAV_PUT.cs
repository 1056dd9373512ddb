/*
 * Writes the request body into a file. A missing target passes the precondition and lock check, is
 * created and gets 201. An existing collection is refused with 405, and an existing file is only
 * checked. The body is then written through a stream binding that receives the action's
 * AcquiredLock.
 */
using System;
using System.Web;
using Common;
using Communication.Interfaces;

using Communication.Server.DAV.Actions;

namespace Communication.Server.DAV.Actions
{
    internal class DAV_PUT : DAVAction
    {
        public DAV_PUT(DAVContext davc)
            : base(davc) { }

        public override void Execute()
        {
            Exception error = null;

            try
            {
                TraceIO("PUT", false, Parameters.ToDebugString());

                IDAVObject info = this.Info;

                if (!info.IsExisting)
                {
                    // check preconditions and locks before creating

                    CheckPreconditionsAndLocks(info, true);
                    info = this.FileSystem.CreateFile(info);
                    // Only creation sets 201 here; overwriting an existing file leaves the status
                    // unchanged.
                    Response.StatusCode = 201;
                }
                else if (info.IsCollection)
                    throw new DAVException(405, "M4423-06: object is a collection.");
                else
                    // check preconditions and locks before writing
                    CheckPreconditionsAndLocks(info, true);

                // get a (possibly locked-secured) stream binding and write

                IStreamBinding stream = this.FileSystem.GetStreamBinding(info, this.AcquiredLock);
                // The whole request input stream is handed to the binding, which does the copying.
                stream.Write(this.Request.InputStream);
            }
            catch (Exception error2)
            {
                error = error2;
                
                throw error2.PreserveStackTrace();
            }
            finally
            {
                // Both traces run on success and on failure; the error is null on success.
                TraceSummary("PUT", error);
                TraceIO("PUT", true);
            }
        }
    }
}
