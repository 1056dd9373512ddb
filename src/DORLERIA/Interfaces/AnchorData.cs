/*
 * Reads and writes one anchor as XML attributes: three byte arrays and an optional key-source
 * string, and nothing else.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;


using Common;
using Common.Xml;

namespace DORLERIA.Interfaces
{
	/// <summary>
	/// Serializes anchor data as one anchor element in the quasadex:dorleria namespace.
	/// </summary>
	public class AnchorData : IXmlSerializable
	{
		/// <summary>
		/// Required identifier, read from the id attribute without the extra flag that ekc and spub
		/// pass.
		/// </summary>
		public byte[] Unique;
		public byte[] EncryptionKeyCheck;
		public byte[] SignaturePublicKey;

		public string KeySource;

		public AnchorData() { }

		/// <summary>
		/// Returns no schema, so the element's shape is defined only by ReadXml and WriteXml.
		/// </summary>
		public XmlSchema GetSchema() => null;

		public void ReadXml(XmlReader reader)
		{
			Unique = reader.GetAttributeBinary32("id");
			EncryptionKeyCheck = reader.GetAttributeBinary32("ekc", true);
			SignaturePublicKey = reader.GetAttributeBinary("spub", true);
			KeySource = reader.GetAttribute("ks");
			// Skip moves the reader past the whole element, including any content, so the caller
			// resumes after it.
			reader.Skip();
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("anchor", "quasadex:dorleria");
			writer.WriteAttributeBinary32("id", Unique);
			writer.WriteAttributeBinary32("ekc", EncryptionKeyCheck, true);
			writer.WriteAttributeBinary("spub", SignaturePublicKey, true);
			// ks is written only when set; on reading, GetAttribute returns null when the
			// attribute is absent, so a null KeySource survives a round trip.
			if (KeySource != null) writer.WriteAttributeString("ks", KeySource);
			writer.WriteEndElement();
		}
	}
}
