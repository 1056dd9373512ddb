/*
 * Holds a snapshot record and its per-source heads, and converts it to and from XML by hand
 * through IXmlSerializable. WriteXml emits a snapshot element whose attributes carry the content
 * key, time and optional label, author and locator, followed by one head child per Head. ReadXml
 * reads those attributes from the element the reader is on, then collects head children and skips
 * any others. Optional attributes are written only when non-null, and terminated only when true,
 * so reading treats their absence as null or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Common;
using DORLERIA.Serialization;
using Common.Xml;

namespace DORLERIA.Changes
{
    /// <summary>
    /// One head child of a snapshot element, mapped field by field to attributes: SourceID to id,
    /// Start to start, Current to current, IsTerminated to terminated, LastUpdate to tlast.
    /// </summary>
    public class Head
    {
        public byte[] SourceID;
        public byte[] Start;
        public byte[] Current;
        public bool IsTerminated;
        public DateTime LastUpdate;
        public Head()
        {
        }
    }

    public class Snapshot : IXmlSerializable
    {
        public byte[] ContentKey { get; set; }
        public Head[] Heads { get; set; }
        public DateTime SnapshotTime { get; set; }
        public string Label { get; set; }
        public object Author { get; set; }
        public string Locator { get; set; }
        public Snapshot()
        {
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            throw new NotSupportedException();
        }

        public void ReadXml(XmlReader reader)
        {
            List<Head> heads = new List<Head>();
            // Attributes are read while the reader is still on the snapshot element, before
            // ReadStartElement moves into its children.
            ContentKey = reader.GetAttributeBinary("sref");
            SnapshotTime = reader.ReadAttributeDateTime("ts");
            Label = reader.GetOptionalAttribute("label");
            // Author is read back as a plain string, although WriteXml converts an arbitrary
            // object through ConvertAuthor.
            Author = reader.GetOptionalAttribute("a");
            Locator = reader.GetOptionalAttribute("l");
            if (reader.IsStartElement() && !reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                while (true)
                {
                    // MoveToContent steps over whitespace and comments; the loop ends at the first
                    // node that is not an element, normally the closing tag that ReadEndElement
                    // then consumes.
                    reader.MoveToContent();
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // Child elements with other names are skipped.
                        if (reader.LocalName == "head")
                        {
                            Head h = new Head();
                            h.SourceID = reader.GetAttributeBinary("id");
                            h.Start = reader.GetAttributeBinary("start");
                            h.Current = reader.GetAttributeBinary("current", true);
                            h.IsTerminated = reader.GetAttribute("terminated") == "1";
                            DateTimeEncoding.TryDecodeU10(reader.GetAttribute("tlast"), out h.LastUpdate);
                            // Skip moves past the head element and any content it has, so it must
                            // come after the attributes are read.
                            reader.Skip();
                            heads.Add(h);
                        }
                        else
                            reader.Skip();
                    }
                    else
                        break;
                }
                reader.ReadEndElement();
            }
            else
                reader.Skip();
            // Heads is always set, to an empty array when the element has no head children.
            Heads = heads.ToArray();
        }

        public void WriteXml(XmlWriter writer)
        {
            // WriteXml writes its own snapshot element around the attributes, while ReadXml
            // expects the reader to be on that element already.
            writer.WriteStartElement("snapshot");
            writer.WriteAttributeBinary("sref", ContentKey, forceUpperCase: true);
            writer.WriteAttributeDateTime("ts", SnapshotTime);
            if (Label != null)
                writer.WriteAttributeString("label", Label);
            if (Author != null)
                writer.WriteAttributeString("a", XmlChangeSetSerializer.ConvertAuthor(Author));
            if (Locator != null)
                writer.WriteAttributeString("l", Locator);
            if (Heads != null)
            {
                foreach (var h in Heads)
                {
                    writer.WriteStartElement("head");
                    writer.WriteAttributeBinary("id", h.SourceID);
                    writer.WriteAttributeBinary("start", h.Start);
                    writer.WriteAttributeBinary("current", h.Current, forceUpperCase: true);
                    if (h.IsTerminated)
                        writer.WriteAttributeString("terminated", "1");
                    writer.WriteAttributeString("tlast", DateTimeEncoding.EncodeU10(h.LastUpdate));
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        #endregion
    }
}
