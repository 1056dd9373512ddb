/*
 * Deletes an existing file or collection once the preconditions and locks on it pass. A missing
 * target gives 404, and no status code is set here.
 */
namespace Communication.Server.DAV.Actions;

using System;

using Common;

internal class DAV_DELETE: DAVAction
{
    public DAV_DELETE(DAVContext davc)
        : base(davc)
    {
    }

    public override void Execute()
    {
        Exception error = null;

        try
        {
            var info = Info;
            TraceIO("DELETE", false, Parameters.ToDebugString());

            if (!info.IsExisting)
            {
                throw new DAVException(404);
            }

            // Runs before Delete, so any exception it raises leaves the target untouched.
            CheckPreconditionsAndLocks(info, true);
            FileSystem.Delete(info);
        }
        catch (Exception ex)
        {
            error = ex;
            throw ex.PreserveStackTrace();
        }
        finally
        {
            TraceSummary("DELETE", error);
            TraceIO("DELETE", true);
        }
    }
}
