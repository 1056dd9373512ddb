using System;
using System.Xml;

namespace Common.Xml
{
    /// <summary>
    /// Typed attributes of XML readers and writers. Binary values are hex (lower case unless asked
    /// otherwise), Binary32 values base32, times round-trip ISO 8601 text. Reading a missing
    /// attribute throws unless it is optional.
    /// </summary>
    public static class XmlAttributeExtensions
    {
        public static string GetOptionalAttribute(this XmlReader reader, string name) => reader.GetAttribute(name);

        public static byte[] GetAttributeBinary(this XmlReader reader, string name, bool optional = false)
        {
            var s = GetRequired(reader, name, optional);
            return s == null ? null : HexEncoding.GetBytes(s);
        }

        public static byte[] GetAttributeBinary32(this XmlReader reader, string name, bool optional = false)
        {
            var s = GetRequired(reader, name, optional);
            return s == null ? null : Base32Encoding.GetBytes(s);
        }

        public static DateTime ReadAttributeDateTime(this XmlReader reader, string name) => XmlDocumentExtensions.ParseDateTime(GetRequired(reader, name, false));

        public static void WriteOptionalAttribute(this XmlWriter writer, string name, string value)
        {
            if (value != null)
                writer.WriteAttributeString(name, value);
        }

        /// <summary>
        /// Writes the bytes as hex; a null value is left out when optional, else written empty.
        /// </summary>
        public static void WriteAttributeBinary(this XmlWriter writer, string name, byte[] value, bool optional = false, bool forceUpperCase = false)
        {
            if (value == null && optional)
                return;
            var hex = value == null ? string.Empty : HexEncoding.GetString(value);
            writer.WriteAttributeString(name, forceUpperCase ? hex : hex.ToLowerInvariant());
        }

        public static void WriteAttributeBinary32(this XmlWriter writer, string name, byte[] value, bool optional = false)
        {
            if (value == null && optional)
                return;
            writer.WriteAttributeString(name, value == null ? string.Empty : Base32Encoding.GetString(value));
        }

        public static void WriteAttributeDateTime(this XmlWriter writer, string name, DateTime value) => writer.WriteAttributeString(name, XmlDocumentExtensions.FormatDateTime(value));

        private static string GetRequired(XmlReader reader, string name, bool optional)
        {
            var s = reader.GetAttribute(name);
            if (s == null && !optional)
                throw new FormatException("E2262-05: element [" + reader.Name + "] attribute [" + name + "] is missing.");
            return s;
        }
    }
}
