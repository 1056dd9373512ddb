/*
 * Base for property actions, holding a name and a namespace URI that are fixed at construction.
 */
using System.Web;

using Communication.Server.DAV.Data;
using Common;
using Communication.Interfaces;

namespace Communication.Server.DAV.Abstract
{
    public abstract class DAVPropAction
    {
        public string Name { get; }

        public string NamespaceURI { get; }

        public DAVPropAction(string name, string namespaceuri)
        {
            this.Name = name;
            this.NamespaceURI = namespaceuri;
        }
    }
}
