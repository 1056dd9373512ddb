/*
 * Names one property to read, by local name and namespace URI.
 */
namespace Communication.Server.DAV.Data;

using Abstract;

public class DAVPropQuery: DAVPropAction
{
    public DAVPropQuery(string name, string namespaceuri)
         : base(name, namespaceuri)
    {
    }
}
