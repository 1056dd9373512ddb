/*
 * Handles WebDAV COPY and MOVE for the resolved source. The Destination header is parsed once into
 * path segments. The target is then checked for existence, Overwrite permission, preconditions and
 * locks, and for a parent collection. Only after that does FileSystem.CopyMove run, with the move
 * flag given by the subclass. The reply is 201 when a new target is created and 204 when an
 * existing one is replaced.
 */
namespace Communication.Server.DAV.Actions;

using System;
using System.Linq;

using Common;
using Interfaces;

/// <summary>
/// Shared COPY/MOVE logic. The destination comes from the absolute Destination URL, and overwriting
/// needs "Overwrite: T" or no Overwrite header.
/// </summary>
internal abstract class DAVCopyMoveAction: DAVAction
{
    /// <summary>
    /// Both headers are parsed lazily on first access and then cached. A failure such as a
    /// malformed Destination is cached by Lazy too, and the same exception is rethrown on every
    /// later read.
    /// </summary>
    private readonly Lazy<string[]> _destination;
    private readonly Lazy<bool> _isoverwrite;

    protected bool IsOverwrite => _isoverwrite.Value;

    /// <summary>
    /// Set by CheckDestination from whether the target already exists; Execute reads it afterwards
    /// to choose 204 over 201.
    /// </summary>
    protected bool Overwriting { get; set; }

    protected string[] Destination => _destination.Value;

    private bool IsMove { get; }

    protected DAVCopyMoveAction(DAVContext davc, bool ismove)
        : base(davc)
    {
        IsMove = ismove;
        _destination = new Lazy<string[]>(ValidateDestination);
        _isoverwrite = new Lazy<bool>(ValidateIsOverwrite);
    }

    private bool ValidateIsOverwrite()
    {
        var ret = false;
        var overwrite = Request.Headers["Overwrite"];
        // Any value except T, in any case, means no overwrite; a missing header allows
        // replacing a target.
        overwrite = string.IsNullOrWhiteSpace(overwrite) ? "T" : overwrite.Trim();
        overwrite = overwrite?.ToLower();
        // Example: a header of " F " trims and lowers to "f", giving false, so an existing target
        // later fails with 412.
        ret = "t" == overwrite;
        Trace(true, "M4329-20: using [Overwrite] " + ret.ToString() + ".");
        return ret;
    }

    private string[] ValidateDestination()
    {
        var destination = Request.Headers["Destination"];
        if (!Uri.TryCreate(destination, UriKind.Absolute, out var uri))
        {
            throw new ArgumentException("E4329-07: malformed destination header.");
        }

        // Drops the query string, then unescapes once, so %2520 ends up as %20; a literal '%'
        // sequence in a name is decoded once as well.
        var log = uri.AbsoluteUri.Split('?').FirstOrDefault();
        log = Uri.UnescapeDataString(log);

        // Unescaped text gets Unicode form C, the default of string.Normalize. This matches the
        // normalization DAVContextFactory applies to the request path, so both paths are compared
        // in the same form.
        log = log.Normalize();

        var ret = ConvertExternalPath(log);
        Trace(ShowValidation, "M4329-08: using [Destination] " + ret.ToPath().Quote() + ".");
        return ret;
    }

    public override void Execute()
    {
        IDAVObject info = null;
        string[] destination = null;

        var verb = IsMove
            ? "MOVE"
            : "COPY";

        Exception error = null;

        try
        {
            TraceIO(verb, false, Parameters.ToDebugString());
            info = Info;

            // Must run before CopyMove: it sets Overwriting and throws 403, 409 or 412 before
            // anything on the file system changes.
            destination = CheckDestination();

            FileSystem.CopyMove(info, destination, IsMove);

            Response.StatusCode = Overwriting ? 204 : 201;
        }
        catch (Exception ex)
        {
            error = ex;
            // The exception is kept for TraceSummary in the finally block, which logs the outcome
            // and the destination on success and failure alike.
            throw ex.PreserveStackTrace();
        }
        finally
        {
            TraceSummary(verb, error, " -> " + destination?.ToRootedPath());
            TraceIO(verb, true);
        }
    }

    private string[] CheckDestination()
    {
        var destination = Destination;
        // An empty segment list names the root, which is refused with 403; it would also leave no
        // parent for the check below.
        if (destination.Length < 1)
        {
            throw new DAVException(403);
        }

        var destinfo = FileSystem.GetSingle(destination, false);
        Overwriting = destinfo.IsExisting;
        // An existing target without overwrite permission fails with 412 before any lock is
        // checked.
        if (Overwriting)
        {
            if (!IsOverwrite)
            {
                throw new DAVException(412);
            }
        }

        CheckPreconditionsAndLocks(destinfo, true);
        // The parent path drops the last segment, so ["a","b","c.txt"] checks ["a","b"]. A missing
        // or non-collection parent gives 409.
        var parent = FileSystem.GetSingle(destination.Take(destination.Length - 1).ToArray(), false);
        if (parent == null
            || !parent.IsCollection)
        {
            throw new DAVException(409);
        }

        return destination;
    }
}
