/*
 * Serves GET for the resolved path. A file is streamed to the response with its content type,
 * unless If-None-Match lists its ETag, which gives 304 with no body. A collection is rendered as a
 * directory listing. A missing target gives 404, and any other kind of object gives 403.
 */
namespace Communication.Server.DAV.Actions;

using System;
using System.Linq;
using System.Threading.Tasks;

using Abstract;
using Common;
using Interfaces;

public class DAV_GET: DAVActionAsync, IActionAsync
{
    protected override bool EnablePathTranslation => true;

    public DAV_GET(DAVContext davc)
        : base(davc)
    {
    }

    public override async Task<int> BeginExecute()
    {
        Exception error = null;

        try
        {
            if (!Info.IsExisting)
            {
                throw new DAVException(404, "E4330-02: file or collection not found (" + Info.Path.ToRootedPath() + ").", null);
            }

            if (Info.IsFile)
            {
                // Exact comparison of the current ETag against each tag listed in the header; on a
                // match the file content is never read.
                if (Parameters.IfNoneMatch.Contains(Info.ETag))
                {
                    TraceIO("GET", true, null, "(not modified)");
                    Response.StatusCode = 304;
                }
                else
                {
                    TraceIO("GET", true, null, "(default)");
                    Response.ContentType = Info.ContentType;
                    await FS2.ReadContent(Info, Response.OutputStream);
                }
                // Returns 0 on every successful branch; failures leave only by exception.
                return 0;
            }

            if (Info.IsCollection)
            {
                TraceIO("GET", true, null, "(directory-listing)");
                GetContent(Info, new DAVDirectoryListingFormat());
                return 0;
            }

            throw new DAVException(403, "E4330-03: object kind was not supported.", null);
        }
        catch (Exception ex)
        {
            error = ex;
            throw ex.PreserveStackTrace();
        }
        finally
        {
            // The summary is logged for success and failure alike, while the TraceIO calls above
            // only mark which branch was taken.
            TraceSummary("GET", error);
        }
    }
}
