/*
 * XmlDocument for WebDAV bodies that binds prefix D to DAV: and Z to the Microsoft namespace. Its
 * NM namespace manager is built lazily from the document's own name table, and XPath queries such
 * as 'D:prop' need it. Initialize and CreateDAVElement build a response: Initialize adds the
 * D-prefixed root with the Z declaration, and CreateDAVElement appends D-prefixed children beneath
 * it.
 */
using System;
using System.Text;
using System.Xml;

namespace Communication.Server.DAV
{
    /// <summary>
    /// http://www.webdav.org/specs/rfc2518.html XML document structured
    /// </summary>
    public class DAVXmlDocument : XmlDocument
    {
        #region Constants 

        public const string DavNamespaceURI = "DAV:";
        public const string MsWin32NamespaceURI = "urn:schemas-microsoft-com:";

        #endregion

        #region Fields

        /// <summary>
        /// Created on first access to NM.
        /// </summary>
        private readonly Lazy<XmlNamespaceManager> _nm;

        #endregion

        #region Access

        public XmlNamespaceManager NM { get => _nm.Value; }

        #endregion

        #region Construct

        public DAVXmlDocument()
            : base()
        {
            _nm = new Lazy<XmlNamespaceManager>(ValidateNamespaceManager);
        }

        #endregion

        #region Support

        /// <summary>Format document as XML string.</summary>
        public string ToDebugString()
        {
            var result = new StringBuilder();
            using (var writer = XmlWriter.Create(result, new XmlWriterSettings() { Indent = true, OmitXmlDeclaration = true }))
            {
                this.WriteTo(writer);
            }
            return result.ToString();
        }

        /// <summary>Initialize required namespace manager.</summary>
        private XmlNamespaceManager ValidateNamespaceManager()
        {
            // Built over this document's NameTable so that prefix lookups share its atomized
            // names.
            XmlNamespaceManager nm = new XmlNamespaceManager(this.NameTable);
            nm.AddNamespace("D", DAVXmlDocument.DavNamespaceURI);
            nm.AddNamespace("Z", DAVXmlDocument.MsWin32NamespaceURI);
            return nm;
        }

        /// <summary>
        /// Clear document, and add root DAV tag with xml namespace declarations.
        /// </summary>
        public XmlElement Initialize(string roottag)
        {
            XmlElement multistatus = CreateElement("D", roottag, DAVXmlDocument.DavNamespaceURI);
            // Declares the Z prefix once on the root for the Win32 elements added beneath it.
            multistatus.SetAttribute("xmlns:Z", DAVXmlDocument.MsWin32NamespaceURI);
            // XmlDocument accepts only one document element, so this requires a document that has
            // no root yet.
            AppendChild(multistatus);
            return multistatus;
        }

        /// <summary>
        /// Augment DAVXmlDocument by creating XmlElement.  
        /// </summary>
        public XmlElement CreateDAVElement(XmlElement parent, string name, string innertext = null, Action<XmlElement> populate = null)
        {
            // Created through the parent's owner document, and appended before the text and
            // populate steps run so that the callback sees the element in place.
            XmlElement element = parent.OwnerDocument.CreateElement("D", name, DavNamespaceURI);
            parent.AppendChild(element);
            if(innertext != null)
            {
                element.InnerText = innertext;
            }
            if(populate != null)
            {
                populate(element);
            }
            return element;
        }

        #endregion
    }
}
