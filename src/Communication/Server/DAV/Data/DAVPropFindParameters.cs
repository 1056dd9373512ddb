/*
 * Property selection for PROPFIND: an all-properties flag, an explicit list of names with their
 * namespaces, and a nullable depth.
 */
namespace Communication.Server.DAV.Data;

using System.Collections.Generic;

public class DAVPropFindParameters
{
    public bool AllProperties { get; internal set; }

    public List<DAVPropQuery> Properties { get; }

    public int? Depth { get; internal set; }

    public DAVPropFindParameters()
    {
        Properties = [];
    }

    /// <summary>
    /// Wraps the name and namespace URI in a DAVPropQuery and appends it; duplicates are not
    /// filtered out.
    /// </summary>
    public void AddProperty(string name, string namespaceuri)
    {
        Properties.Add(new DAVPropQuery(name, namespaceuri));
    }
}
