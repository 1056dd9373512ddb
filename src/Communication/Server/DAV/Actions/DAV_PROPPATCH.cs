/*
 * Applies PROPPATCH to an existing object through the second binding interface and sends the
 * resulting XML. A missing object gives 404, and a binding without that interface gives
 * NotSupportedException. After a successful patch, the request document is stored in the shared
 * property cache under the object's path.
 */
using System;
using System.Web;
using System.IO;
using Common;
using Communication.Interfaces;
using Communication.Interfaces.DAV;
using Communication.Server.DAV.Data;

namespace Communication.Server.DAV.Actions
{
    internal class DAV_PROPPATCH : DAVAction
    {
        public DAV_PROPPATCH(DAVContext davc)
            : base(davc) { }

        public override void Execute()
        {
            Exception error = null;
            DAVXmlDocument output = null;

            try
            {
                IDAVObject info = this.Info;

                if (!info.IsExisting)
                    throw new DAVException(404);

                TraceIO("PROPPATCH", false, Parameters.ToDebugString());

                if (this.FileSystem is IDAVFileSystemBinding2 fs2)
                {
                    output = fs2.PropPatch(info, this.Parameters.PropertyPatch);
                    // Runs only after PropPatch returns, so a patch that throws leaves the cache
                    // unchanged.
                    DAVAction.PropCache.Capture(info.Path, this.Parameters.Document);

                    SendResponse(output);
                }
                else
                    throw new NotSupportedException();
            }
            catch (Exception error2)
            {
                error = error2;
                
                throw error2.PreserveStackTrace();
            }
            finally
            {
                // The summary logs the request document and the second trace logs the reply; both
                // run on failure too.
                TraceSummary("PROPPATCH", error,
                    Parameters.Document?.ToDebugString());
                
                TraceIO("PROPPATCH", true,
                    output?.ToDebugString());
            }
        }
    }
}
