/*
 * Holds the parsed request values for one DAV call. Setters are internal, so code outside this
 * assembly can only read the values. ToDebugString gives a multi-line dump for tracing.
 */
namespace Communication.Server.DAV.Data;

using System;
using System.Linq;
using System.Text;

using Common;
using Interfaces.DAV;

public class DAVRequestParameters
{
    public int Depth { get; internal set; }

    public string Destination { get; internal set; }

    public DAVXmlDocument Document { get; internal set; }

    /// <summary>
    /// Derived from Document, so a request counts as having a body only once its XML has been set.
    /// </summary>
    public bool HasBody => Document != null;

    public string[] IfNoneMatch { get; internal set; }

    public DAVLockSpec LockInfo { get; internal set; }

    public string LockToken { get; internal set; }

    public DAVPropPatchParameters PropertyPatch { get; internal set; }

    public DAVPropFindParameters PropertyFind { get; internal set; }

    public TimeSpan? Timeout { get; internal set; }

    public DAVRequestParameters()
    {
    }

    /// <summary>
    /// Starts with the type name and a dump from ObjectDebugFormatter, then adds a section for each
    /// set value.
    /// </summary>
    public string ToDebugString()
    {
        var sb = new StringBuilder();
        sb.Append("[" + GetType().Name + "]:\n" + ObjectDebugFormatter.ToDebugString(this));
        // Zero, the default, is left out; for example, Depth 1 with no other values adds just
        // "Depth: 1".
        if (Depth > 0)
        {
            sb.AppendLine();
            sb.Append("Depth: " + Depth.ToString());
        }
        // A null array and an empty one are both skipped.
        if ((IfNoneMatch?.Length ?? 0) > 0)
        {
            sb.AppendLine();
            sb.Append("IfNoneMatch: " + IfNoneMatch.ToSeparatorList());
        }

        if (Timeout != null)
        {
            sb.AppendLine();
            sb.Append("Timeout: " + Timeout.ToString());
        }
        if (LockToken != null)
        {
            sb.AppendLine();
            sb.AppendLine("LockToken: " + LockToken);
        }
        if (PropertyFind != null)
        {
            sb.AppendLine();
            sb.AppendLine("[PropertyFind]");
            sb.Append(ObjectDebugFormatter.ToDebugString(PropertyFind));
        }
        if (PropertyPatch != null)
        {
            sb.AppendLine();
            sb.AppendLine("[PropertyPatch]");
            sb.Append(ObjectDebugFormatter.ToDebugString(PropertyPatch));
        }
        if (LockInfo != null)
        {
            sb.AppendLine();
            sb.AppendLine("[LockInfo]");
            sb.Append(ObjectDebugFormatter.ToDebugString(LockInfo));
        }
        if (Document != null)
        {
            sb.AppendLine();
            sb.AppendLine("[Document]");
            sb.Append(Document.ToDebugString());
        }
        return sb.ToString();
    }
}
