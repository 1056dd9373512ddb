/*
 * Turns XML elements into content objects through a registry keyed on namespace and local name.
 * The static constructor registers the built-in content types. Load looks up the current element,
 * creates the matching type and lets it read itself through IXmlSerializable. HtmlContent wraps
 * bare markup in an XHTML div and requires an XHTML root. GenericContent keeps any unregistered
 * element as a raw document, and InterchangeContent holds an anchor and an optional location as
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using DORLERIA.Content.Attributes;
using DORLERIA.Exceptions;
using System.Xml.Serialization;
using Common;
using Common.Xml;
using Log = Common.Log;

namespace DORLERIA.Content
{
  public static class ContentFactory
  {
    private static readonly Dictionary<string, Type> _map = new Dictionary<string, Type>();

    public const string DefaultNamespaceURI = "quasadex:dorleria";

    private static void Warning(string message) => Log.Warning("{0}", new object[] { message });

    static ContentFactory()
    {
      Register(null, "http://www.w3.org/1999/xhtml", typeof (HtmlContent));
      Register("x", DefaultNamespaceURI, typeof (ExternalBindingContent));
      Register("interchange", DefaultNamespaceURI, typeof (InterchangeContent));
      Register("repository", DefaultNamespaceURI, typeof (RepositoryBindingContent));
      Register("policy", DefaultNamespaceURI, typeof(PolicyContent));
      Register("text", DefaultNamespaceURI, typeof (TextContent));
      Register("ts", DefaultNamespaceURI, typeof (TimeStampContent));
    }

    /// <summary>
    /// Has no body; calling it only forces the static constructor, and so the built-in
    /// registrations, to run first.
    /// </summary>
    public static void Initialize()
    {
    }

    public static void Register(string name, string nsuri, Type type)
    {
      // A null name registers the whole namespace, which Load tries after the exact key, so the
      // XHTML entry matches every XHTML element. Registering a tag again replaces its type.
      string tag = (name == null) ? nsuri : nsuri + ":" + name;
      _map[tag] = type;
    }

    public static object Load(XmlReader reader)
    {
      IXmlSerializable content;
      // For an element ts in the default namespace the key is "quasadex:dorleria:ts".
      string key = reader.NamespaceURI + ":" + reader.LocalName;
      Type type;
      if (!_map.TryGetValue(key, out type))
      {
        if (!_map.TryGetValue(reader.NamespaceURI, out type))
        {
          ContentFactory.Warning(
            "W2377-08: DORLERIA content element " + key.Quote() + " was mapped to generic content.");
          type = typeof(GenericContent);
        }
      }

      // The mapped type needs a public parameterless constructor and must implement
      // IXmlSerializable, or this line throws.
      content = (IXmlSerializable)Activator.CreateInstance(type);
      content.ReadXml(reader);
      return content;
    }

    public static object CreateHtml(string htmlstring)
    {
      return new HtmlContent(htmlstring);
    }
  }

  public class GenericContent : IXmlSerializable
  {
    protected XmlDocument _doc;

    public System.Xml.Schema.XmlSchema GetSchema()
    {
      throw new NotImplementedException();
    }

    public void ReadXml(XmlReader reader)
    {
      _doc = new XmlDocument();
      // Copies the whole element into the document; Skip then moves the outer reader past it.
      _doc.Load(reader.ReadSubtree());
      reader.Skip();
    }

    public void WriteXml(XmlWriter writer)
    {
      if (_doc != null)
        _doc.WriteTo(writer);
    }
  }

  public class HtmlContent : IXmlSerializable
  {
    private readonly XmlDocument _dom;

    public const string XHTML = "http://www.w3.org/1999/xhtml";

    public string HtmlText
    {
      get { return _dom.OuterXml; }
    }

    public HtmlContent()
    {
      _dom = new XmlDocument {PreserveWhitespace = true};
    }

    public HtmlContent(string htmlstring) : this()
    {
      _dom.LoadXml(htmlstring);
      // Only a root with no namespace is wrapped. Markup such as <p>hi</p> becomes an XHTML div
      // holding it, and the default xmlns puts the inner elements into XHTML too. The first
      // LoadXml still needs well-formed input with a single root, and a root in any other
      // namespace is left for ValidateContent to reject.
      if (_dom.DocumentElement.NamespaceURI != XHTML
        && string.IsNullOrEmpty(_dom.DocumentElement.NamespaceURI))
      {
        _dom.LoadXml("<div" +
                        " xmlns=" + XHTML.CQuote() +
                        " class=" + "U2672-12".CQuote() + ">" +
                        htmlstring + "</div>");
      }
      ValidateContent();
    }

    public System.Xml.Schema.XmlSchema GetSchema()
    {
      throw new NotImplementedException();
    }

    public void ReadXml(XmlReader reader)
    {
      using (var xr = reader.ReadSubtree())
        _dom.Load(xr);
      // After the subtree reader is disposed, the outer reader rests on the element's end tag,
      // which this consumes.
      reader.ReadEndElement();
    }

    public void WriteXml(XmlWriter writer)
    {
      _dom.DocumentElement.WriteTo(writer);
    }

    private void ValidateContent()
    {
      XmlElement el;
      if ((el = _dom.DocumentElement) == null) throw new HtmlContentException("E2563-16: DORLERIA content is empty.");
      if (!XHTML.Equals(el.NamespaceURI)) throw new HtmlContentException("E2563-17: DORLERIA expected XHTML content, found " + el.NamespaceURI.Quote() + ".");
    }
  }

  public sealed class InterchangeContent : Interfaces.IInterchange, IXmlSerializable
  {
    public const string TagName = "interchange";
    public byte[] Anchor { get; private set; }
    public string Location { get; set; }

    public InterchangeContent()
    {
    }

    public InterchangeContent(byte[] anchor, string location = null)
    {
      Anchor = anchor;
      Location = location;
    }

    public System.Xml.Schema.XmlSchema GetSchema()
    {
      throw new NotImplementedException();
    }

    public void ReadXml(XmlReader reader)
    {
      Anchor = reader.GetAttributeBinary32("a");
      Location = reader.GetOptionalAttribute("r");
      reader.Skip();
    }

    public void WriteXml(XmlWriter writer)
    {
      writer.WriteStartElement(TagName);
      writer.WriteAttributeBinary32("a", Anchor);
      // An empty Location is omitted just like a null one.
      if (!string.IsNullOrEmpty(Location)) writer.WriteAttributeString("r", Location);
      writer.WriteEndElement();
    }
  }
}
