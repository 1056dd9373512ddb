using System;

namespace QUASADEX.Attributes
{
    /// <summary>
    /// XML namespace URI that identifies the content type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class XmlNamespaceURIAttribute : Attribute
    {
        public string NamespaceURI { get; }

        public XmlNamespaceURIAttribute(string namespaceuri)
        {
            NamespaceURI = namespaceuri;
        }
    }
}
