/*
 * Property changes for PROPPATCH, split into lists of properties to set and properties to remove.
 */
namespace Communication.Server.DAV.Data;

using System.Collections.Generic;

public class DAVPropPatchParameters
{
    /// <summary>
    /// Getter-only and created empty in the constructor, so callers fill the lists rather than
    /// replace them.
    /// </summary>
    public List<DAVPropSet> Set { get; }

    public List<DAVPropRemove> Remove { get; }

    public DAVPropPatchParameters()
    {
        Set = [];
        Remove = [];
    }
}
