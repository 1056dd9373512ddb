/*
 * Names one property to remove, by local name and namespace URI.
 */
namespace Communication.Server.DAV.Data;

using Abstract;

public class DAVPropRemove: DAVPropAction
{
    public DAVPropRemove(string name, string namespaceuri)
        : base(name, namespaceuri)
    {
    }
}
