/*
 * Answers HEAD by confirming that the target exists and throwing a 404 DAVException if not; this
 * action writes no headers, status or body itself.
 */
namespace Communication.Server.DAV.Actions;

using System;

using Common;

internal class DAV_HEAD: DAVAction
{
    public DAV_HEAD(DAVContext davc)
        : base(davc)
    {
    }

    public override void Execute()
    {
        Exception error = null;

        try
        {
            TraceIO("HEAD", false, Parameters.ToDebugString());

            if (!Info.IsExisting)
            {
                throw new DAVException(404, "E4330-16: file not found.", null);
            }
        }
        catch (Exception ex)
        {
            // Recorded so the finally block's summary reports the failure before it is rethrown.
            error = ex;
            throw ex.PreserveStackTrace();
        }
        finally
        {
            TraceSummary("HEAD", error);
            TraceIO("HEAD", true);
        }
    }
}
