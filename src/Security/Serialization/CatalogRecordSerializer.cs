/*
 * Converts a CatalogKeyRecord to and from one BER element holding the key ID, then either private
 * or public key bytes, optional label and qualifier groups, one application-tagged element per
 * attribute, and the key kind's type name. Deserialize begins at the key ID, so the caller must
 * already have consumed the element's start tag; it reads until that element's end tag, accepting
 * fields in any order but throwing on an unknown tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Serialization.BER;
using Common;
using Security.Interfaces.Catalogs;

namespace Security.Serialization
{
	/// <summary>
	/// Serializes/deserializes a particular catalog entry.
	/// </summary>
	public class CatalogRecordSerializer
	{
		/// <summary>
		/// The key tags 0 and 3 are primitive because they hold raw bytes; labels, qualifiers, key
		/// kind and attributes are constructed because they contain nested elements.
		/// </summary>
		static readonly Tag PrivateKeyTag = new Tag(TagClass.ContextSpecific, false, 0);
		static readonly Tag LabelsKeyTag = new Tag(TagClass.ContextSpecific, true, 1);
		static readonly Tag QualifiersKeyTag = new Tag(TagClass.ContextSpecific, true, 2);
		static readonly Tag PublicKeyTag = new Tag(TagClass.ContextSpecific, false, 3);
		static readonly Tag KeyKindTag = new Tag(TagClass.ContextSpecific, true, 4);
		static readonly Tag AttributeTag = new Tag(TagClass.Application, true, 12);

		public CatalogKeyRecord Deserialize(BERReader reader)
		{
			var record = new CatalogKeyRecord();
			var labels = new List<string>();
			var qualifiers = new List<string>();
			var attributes = new List<CatalogAttribute>();
			
			// read key ID
			record.KeyID = reader.ReadOctetString();
			// Each Read advances to the next child; the loop ends at the record element's end tag.
			while (!reader.Read().IsEndTag)
			{
				var tag = reader.Node.Tag;
				if (tag == PrivateKeyTag)
				{
					// private key
					record.PrivateKey = reader.Node.Value;
				}
				else if (tag == PublicKeyTag)
				{
					// public key
					record.PublicKey = reader.Node.Value;
				}
				else if (tag == LabelsKeyTag)
				{
					// key info tags
					while (!reader.Read().IsEndTag)
					{
						// The inner loop consumes the group's own end tag, so the outer loop
						// resumes at the next field.
						var label_tag = reader.Node.Tag;
						if (label_tag != UniversalTags.UTF8String)
							throw new Exception("expected UTF8String for label.");
						labels.Add(reader.Node.GetUTF8String());
					}
				}
				else if (tag == QualifiersKeyTag)
				{
					// key info tags
					while (!reader.Read().IsEndTag)
					{
						var label_tag = reader.Node.Tag;
						if (label_tag != UniversalTags.UTF8String)
							throw new Exception("expected UTF8String for qualfier.");
						qualifiers.Add(reader.Node.GetUTF8String());
					}
				}
				else if (tag == AttributeTag)
				{
					// The attribute element's children are read in a fixed order, an integer kind
					// then an octet string value, and ReadEndElement then leaves the element.
					var item = new CatalogAttribute();
					item.Kind = reader.ReadInt32();
					item.Value = reader.ReadOctetString();
					reader.ReadEndElement();
					attributes.Add(item);
				}
				else if (tag == KeyKindTag)
				{
					// The resolved type is created through its parameterless constructor, and that
					// instance becomes the record's KeyKind.
					string typename = reader.ReadUTF8String();
					reader.ReadEndElement();
					record.KeyKind = System.Activator.CreateInstance(PartialTypeResolver.Resolve(typename));
				}
				else
					throw new Exception("unhandled tag " + tag + " in catalog.");
			}
			// Absent groups become empty arrays, never null.
			record.Labels = labels.ToArray();
			record.Qualifiers = qualifiers.ToArray();
			record.Attributes = attributes.ToArray();
			return record;
		}

		public void Serialize(CatalogKeyRecord record, BERWriter writer, Tag tag = null)
		{
			// A record needs at least one key; when both are set, only the private key is written.
			if (record.PrivateKey == null && record.PublicKey == null)
				throw new ArgumentException("catalog key record missing key information.");

			// SEQUENCE is the default; callers can pass another tag to embed the record as a
			// tagged field.
			tag = tag ?? UniversalTags.SEQUENCE;
			writer.WriteStartElement(tag);

			// write the key ID
			writer.WriteOctetString(record.KeyID);

			if (record.PrivateKey != null)
			{
				writer.WriteOctetString(record.PrivateKey, PrivateKeyTag);
			}
			else
			{
				writer.WriteOctetString(record.PublicKey, PublicKeyTag);
			}

			// write labels
			if (record.Labels != null && record.Labels.Length > 0)
			{
				// Groups that are null or empty are omitted entirely, and Deserialize reads their
				// absence back as empty arrays.
				writer.WriteStartElement(LabelsKeyTag);
				foreach (string label in record.Labels)
				{
					writer.WriteUTF8String(label);
				}
				writer.WriteEndElement();
			}

			// write qualifiers
			if (record.Qualifiers != null && record.Qualifiers.Length > 0)
			{
				writer.WriteStartElement(QualifiersKeyTag);
				foreach (string qualifier in record.Qualifiers)
				{
					writer.WriteUTF8String(qualifier);
				}
				writer.WriteEndElement();
			}

			// write attributes
			if (record.Attributes != null && record.Attributes.Length > 0)
			{
				foreach (var attribute in record.Attributes)
				{
					// Each attribute gets its own [APPLICATION 12] element instead of one shared
					// group, matching the per-element branch in Deserialize.
					writer.WriteStartElement(AttributeTag);
					writer.WriteInteger(attribute.Kind);
					writer.WriteOctetString(attribute.Value);
					writer.WriteEndElement();
				}
			}

			// write key kind name
			if (record.KeyKind != null)
			{
				// write the key kind name, this is used to load a .Net type to deserialize
				// the private key bytes.
				writer.WriteStartElement(KeyKindTag);
				// Only the short type name, without namespace, is stored, so PartialTypeResolver
				// must find the type by that name when reading.
				writer.WriteUTF8String(record.KeyKind.GetType().Name);
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}
	}
}
