/*
 * Answers PROPFIND on an existing object with a 207 status. A missing object logs an optional
 * warning and throws a 404 DAVException. When the request carries no parsed property query, the
 * action asks for all properties at the request's depth. A binding that implements the second
 * interface produces the XML, which is also fed to the shared property cache before it is sent.
 * Any other binding falls back to GetContent with a PROPFIND format.
 */
using System;
using System.Web;
using System.IO;
using Common;
using Communication.Interfaces;
using DavDialect = Communication.Server.DAV.Data.DAVPropFindParameters;
using Communication.Interfaces.DAV;
using Communication.Server.DAV.Data;

using Communication.Server.DAV.Actions;

namespace Communication.Server.DAV.Actions
{
    internal class DAV_PROPFIND : DAVAction
    {
        public DAV_PROPFIND(DAVContext davc)
            : base(davc) { }

        public override void Execute()
        {
            Exception error = null;
            DAVXmlDocument output = null;

            try
            {
                IDAVObject info = this.Info;
            
                if (!info.IsExisting)
                {
                    // Logged only when ShowWarnings is set; the 404 follows either way.
                    Warning(this.ShowWarnings, $"W4434-04: object {info.Path.ToRootedPath().Quote(QuoteFormat.Semantic)} was not found.");

                    // explicit error 404

                    throw new DAVException(404, "E4330-01: requested object does not exist.");
                }

                DavDialect dav = this.Parameters.PropertyFind;

                // A request without a property query is treated as a request for all properties at
                // the given Depth.
                if (dav == null)
                {
                    dav = new DavDialect();
                    dav.Depth = Parameters.Depth;
                    dav.AllProperties = true;
                }
                
                TraceIO("PROPFIND", false, Parameters.ToDebugString());

                if (this.FileSystem is IDAVFileSystemBinding2 fs2)
                {
                    output = fs2.PropFind(info, dav);
                    
                    // PropCache is reached through the DAVAction type, so one cache is shared by
                    // all requests.
                    DAVAction.PropCache.Populate(output);
                    SendResponse(output);
                }
                else
                {
                    // this is an unlikely fallback

                    this.GetContent(info, new DAVPropFindFormat());
                }

                // Set on both paths, after the content has been written.
                Response.StatusCode = 207;
            }
            catch (Exception error2)
            {
                // Kept for the summary in the finally block, then rethrown with its stack trace.
                error = error2;
                
                throw error2.PreserveStackTrace();
            }
            finally
            {
                // output is null when the action failed or took the fallback path, so the trace
                // logs only the request headers.
                TraceSummary("PROPFIND", error,
                    HC.Request.Headers.ToDebugString(),
                    output?.ToDebugString());
                
                TraceIO("PROPFIND", true,
                    output?.ToDebugString());
            }
        }
    }
}
