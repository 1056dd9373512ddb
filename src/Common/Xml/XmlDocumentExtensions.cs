using System;
using System.Xml;

namespace Common.Xml
{
    /// <summary>
    /// Typed attributes of XML elements. Binary32 values are base32, times round-trip ISO 8601
    /// text. Reading a missing attribute throws, unless nothrow is set (or required is not), which
    /// gives the default value instead.
    /// </summary>
    public static class XmlDocumentExtensions
    {
        private static string Read(XmlElement e, string name, bool nothrow)
        {
            if (e.HasAttribute(name))
                return e.GetAttribute(name);
            if (nothrow)
                return null;
            throw new FormatException("E2262-04: element [" + e.Name + "] attribute [" + name + "] is missing.");
        }

        public static string ReadAttributeString(this XmlElement e, string name, bool nothrow = false) => Read(e, name, nothrow);

        public static string ReadAttributeString(this XmlNode e, string name, bool required) => Read((XmlElement)e, name, !required);

        public static long ReadAttributeLong(this XmlElement e, string name, bool nothrow = false, long defaultvalue = 0)
        {
            var s = Read(e, name, nothrow);
            return s == null ? defaultvalue : XmlConvert.ToInt64(s);
        }

        public static long ReadAttributeLong(this XmlNode e, string name, bool required, long defaultvalue = 0) => ((XmlElement)e).ReadAttributeLong(name, !required, defaultvalue);

        public static int ReadAttributeInt32(this XmlElement e, string name, bool nothrow = false, int defaultvalue = 0)
        {
            var s = Read(e, name, nothrow);
            return s == null ? defaultvalue : XmlConvert.ToInt32(s);
        }

        public static int ReadAttributeInt32(this XmlNode e, string name, bool required, int defaultvalue = 0) => ((XmlElement)e).ReadAttributeInt32(name, !required, defaultvalue);

        public static bool ReadAttributeBoolean(this XmlElement e, string name, bool nothrow = false, bool defaultvalue = false)
        {
            var s = Read(e, name, nothrow);
            return s == null ? defaultvalue : XmlConvert.ToBoolean(s);
        }

        public static byte[] ReadAttributeBinary32(this XmlElement e, string name, bool nothrow = false)
        {
            var s = Read(e, name, nothrow);
            return s == null ? null : Base32Encoding.GetBytes(s);
        }

        public static DateTime ReadAttributeDateTime(this XmlElement e, string name, bool nothrow = false)
        {
            var s = Read(e, name, nothrow);
            return s == null ? default(DateTime) : ParseDateTime(s);
        }

        /// <summary>
        /// Sets the attribute; a null value removes it, or with writenull writes it empty.
        /// </summary>
        public static void WriteAttributeString(this XmlElement e, string name, string value, bool writenull = true)
        {
            if (value != null || writenull)
                e.SetAttribute(name, value ?? string.Empty);
            else
                e.RemoveAttribute(name);
        }

        /// <summary>
        /// Sets the attribute, or removes it when the value is the default one.
        /// </summary>
        public static void WriteAttributeBoolean(this XmlElement e, string name, bool value, bool defaultvalue)
        {
            if (value == defaultvalue)
                e.RemoveAttribute(name);
            else
                e.SetAttribute(name, XmlConvert.ToString(value));
        }

        public static void WriteAttributeInt32(this XmlElement e, string name, int value) => e.SetAttribute(name, XmlConvert.ToString(value));

        public static void WriteAttributeDateTime(this XmlElement e, string name, DateTime value) => e.SetAttribute(name, FormatDateTime(value));

        internal static string FormatDateTime(DateTime value) => XmlConvert.ToString(value, XmlDateTimeSerializationMode.RoundtripKind);

        internal static DateTime ParseDateTime(string s) => XmlConvert.ToDateTime(s, XmlDateTimeSerializationMode.RoundtripKind);
    }
}
