/*
 * Names one property to set, by local name and namespace URI.
 */
namespace Communication.Server.DAV.Data;

using Abstract;

public class DAVPropSet: DAVPropAction
{
    public DAVPropSet(string name, string namespaceuri)
        : base(name, namespaceuri)
    {
    }
}
