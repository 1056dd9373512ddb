/*
 * Writes any argument as an XML element tree through an XmlWriter. WriteDocument opens a root
 * element that declares the s and e prefixes, and Write holds the XmlWriter in Writer while
 * WriteRecurse walks the value. WriteRecurse dispatches on the runtime value: null, scalars and
 * strings, object references, asset identifiers, collections and byte arrays, and type-set members
 * by descriptor or by reflection. Any other object goes through IXmlSerializable or becomes an
 * object reference. Platform values use PlatformURI, types and enums use CommandSetURI, and
 * members use ElementURI. Most element writers are virtual, so subclasses can change how elements
 * are named.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using QUASADEX.Interfaces;
using QUASADEX.RuntimeTypes;
using System;
using System.Xml.Serialization;
using Common;
using QUASADEX.Serialization.Binary;
using Common.Xml;
using QUASADEX.Commands.Content.Specifiers;
using static QUASADEX.Converter.CommonConverters;
using QUASADEX.Commands;
using QUASADEX.Extensions;

namespace QUASADEX.Serialization
{
    /// <summary>
    /// Serialize any argument as XML with the QUASADEX platform types and texts.
    /// </summary>
    public abstract class CXWriter
    {
        /// <summary>
        /// Set only by the execution-target constructor and passed to ObjectReferenceConverter for
        /// objects outside the type-set; with the types constructor it is null there.
        /// </summary>
        private readonly IExecutionTarget _et;
        private readonly SerializationTypeCollection _types;
        /// <summary>
        /// Namespace for platform elements such as string, number, null and collection. The root
        /// element also uses it, bound to the prefix s.
        /// </summary>
        public const string PlatformURI = "quasadex:TypeSet:platform-1648";
        /// <summary>
        /// Namespace for member elements, bound to the prefix e on the root.
        /// </summary>
        public const string ElementURI = "quasadex:element";
        /// <summary>
        /// Namespace for type and enum elements. It is not declared on the root, so XmlWriter
        /// declares it wherever it is first used.
        /// </summary>
        public const string CommandSetURI = "quasadex:TypeSet:unspecified";

        /// <summary>
        /// Optional identifier on the child element
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// Set only during Write, so element writers called outside Write see null.
        /// </summary>
        protected XmlWriter Writer { get; private set; }

        /// <summary>
        /// Constructor against types.
        /// </summary>
        /// <param name="types"></param>
        public CXWriter(IEnumerable<Type> types)
        {
            _types = SerializationTypeCollection.MakeTypeCollection(types);
        }

        /// <summary>
        /// Constructor against execution target.
        /// </summary>
        /// <param name="et"></param>
        public CXWriter(IExecutionTarget et)
        {
            _et = et;
            _types = SerializationTypeCollection.MakeTypeCollection(et.GetCommands());
        }

        /// <summary>
        /// Write a document in an XML writer with exposed tag.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="argument"></param>
        /// <param name="tag"></param>
        public void WriteDocument(XmlWriter writer, object argument, string tag = null)
        {
            // The root tag defaults to "construction" when none is given.
            this.WriteStartElement(writer, tag != null ? tag : "construction");
            this.Write(writer, argument);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Start element with the URIs.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="tag"></param>
        public virtual void WriteStartElement(XmlWriter writer, string tag)
        {
            writer.WriteStartElement(tag, PlatformURI);
            // Declaring the prefixes on the root lets nested elements in these namespaces reuse
            // them instead of declaring their own.
            writer.WriteAttributeString("xmlns", "s", null, CXWriter.PlatformURI);
            writer.WriteAttributeString("xmlns", "e", null, CXWriter.ElementURI);
        }

        /// <summary>
        /// Write the top argument.
        /// </summary>
        /// <param name="argument"></param>
        public void Write(XmlWriter writer, object argument)
        {
            try
            {
                Writer = writer;

                this.WriteRecurse(argument);
            }
            finally
            {
                // Cleared even on an exception, so a failed write leaves no writer behind.
                Writer = null;
            }
        }

        /// <summary>
        /// Strings count as values here so they become string elements. Otherwise they would reach
        /// the IEnumerable branch in WriteRecurse and be written as a collection of characters.
        /// </summary>
        private bool IsValueType(object argument)
        {
            var otype = argument.GetType();
            if (otype.IsValueType)
            {
                return true;
            }
            if (otype == typeof(string))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Write apropos to the platform types.
        /// </summary>
        /// <param name="tag"></param>
        protected virtual void WriteStartPlatform(string tag)
        {
            Writer.WriteStartElement(tag, PlatformURI);
        }


        /// <summary>
        /// Write the value.
        /// </summary>
        /// <param name="argument"></param>
        protected virtual void WriteValue(object argument)
        {
            var type = argument.GetType();
            // Enums take their type name as the element name. Only int and long become numbers, so
            // other value types such as short or decimal reach the NotSupportedException.
            if (type.IsEnum)
            {
                this.WriteEnumValue(argument, type);
            }
            else if (argument is string s)
            {
                this.WriteString(s);
            }
            else if (argument is int || argument is long)
            {
                this.WriteNumber(argument);
            }
            else if (argument is bool)
            {
                this.WriteBoolean(argument);
            }
            else if (argument is DateTime)
            {
                this.WriteDateTime(argument);
            }
            else if (argument is Guid)
            {
                this.WriteGuid(argument);
            }
            else if (argument is double dvalue)
            {
                this.WriteDouble(dvalue);
            }
            else if (argument is XmlContentSpecifier xmlcs)
            {
                XmlDocument xmldoc = new XmlDocument();
                // With no resolver, parsing does not fetch any external DTDs or entities that the
                // content refers to.
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(xmlcs.Text);
                // The parsed content is written as-is into the output, with no wrapping platform
                // element.
                xmldoc.WriteTo(Writer);
            }
            else
            {
                throw new NotSupportedException(
                    $"E2174-01: [CXWriter] value type [{type.Name}] not supported.");
            }
        }

        /// <summary>
        /// Write start type.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="desc"></param>
        protected virtual void WriteStartType(Type type, SerializationDescriptor desc)
        {
            // The element is named by the type's short name, so types with the same name in
            // different namespaces produce the same tag.
            Writer.WriteStartElement(type.Name, CommandSetURI);
        }

        /// <summary>
        /// Write start member.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="member"></param>
        protected virtual void WriteStartMember(string name, SerializationElement member)
        {
            Writer.WriteStartElement(name, CXWriter.ElementURI);
        }

        /// <summary>
        /// Write the date-time.
        /// </summary>
        /// <param name="argument"></param>
        protected virtual void WriteDateTime(object argument)
        {
            this.WriteStartPlatform("time");
            // The "u" pattern ends in Z, but the value is not converted to UTC first, so a local
            // time is written unchanged with a Z suffix.
            Writer.WriteString(((DateTime)argument).ToString("u"));
            Writer.WriteEndElement();
        }

        /// <summary>
        /// Write the boolean
        /// </summary>
        /// <param name="argument"></param>
        protected virtual void WriteBoolean(object argument)
        {
            // The value itself is the element name: true gives an empty true element with no text.
            var tag = (bool)argument ? "true" : "false";
            this.WriteStartPlatform(tag);
            Writer.WriteEndElement();
        }

        /// <summary>
        /// Write a number.
        /// </summary>
        /// <param name="argument"></param>
        protected virtual void WriteNumber(object argument)
        {
            this.WriteStartPlatform("number");
            Writer.WriteString(argument.ToString());
            Writer.WriteEndElement();
        }

        /// <summary>
        /// Write a string
        /// </summary>
        /// <param name="argument"></param>
        protected virtual void WriteString(string argument)
        {
            this.WriteStartPlatform("string");
            Writer.WriteString(argument);
            Writer.WriteEndElement();
        }

        /// <summary>
        /// Write an enumerated value
        /// </summary>
        /// <param name="argument"></param>
        protected virtual void WriteEnumValue(object argument, Type type)
        {
            // An enum value Red of type Color, for example, becomes a Color element containing
            // Red; combined flags appear as their ToString text.
            Writer.WriteStartElement(argument.GetType().Name, CommandSetURI);
            Writer.WriteString(argument.ToString());
            Writer.WriteEndElement();
        }

        /// <summary>
        /// Write the double value
        /// </summary>
        /// <param name="dvalue"></param>
        protected virtual void WriteDouble(double dvalue)
        {
            this.WriteStartPlatform("double");
            // The invariant culture keeps '.' as the decimal separator, so 1.5 is written as "1.5"
            // under any thread culture.
            Writer.WriteString(dvalue.ToString(System.Globalization.CultureInfo.InvariantCulture));
            Writer.WriteEndElement();
        }

        /// <summary>
        /// Write an asset or variable identifier
        /// </summary>
        /// <param name="argument"></param>
        protected virtual void WriteAssetIdentifier(object argument)
        {
            Writer.WriteElementString("identifier", PlatformURI, argument.ToString());
        }

        /// <summary>
        /// Write an object-reference.
        /// </summary>
        /// <param name="oref"></param>
        protected virtual void WriteObjectReference(ObjectReference oref)
        {
            this.WriteStartPlatform("object");

            // The handle becomes the id attribute; the owner attribute is added only when the
            // reference has an owner.
            Writer.WriteAttributeString("id", oref.Handle.ToString());
            if (oref.Owner != null)
            {
                Writer.WriteAttributeBinary32("owner", oref.Owner.Data);
            }
            Writer.WriteEndElement();
        }

        /// <summary>
        /// Write recursively.
        /// </summary>
        /// <param name="argument"></param>
        private void WriteRecurse(object argument)
        {
            // Null is checked before MakeSerializable and written as an empty platform null
            // element.
            if (argument == null)
            {
                this.WriteStartPlatform("null");
                Writer.WriteEndElement();
                return;
            }

            // Converts values such as exceptions and types before the runtime type is taken.
            argument = SerializationConverter.MakeSerializable(argument);
            var type = argument.GetType();

            if (this.IsValueType(argument))
            {
                this.WriteValue(argument);
                return;
            }

            if (argument is ObjectReference oref)
            {
                this.WriteObjectReference(oref);
                return;
            }
            if (argument is IAssetOrVariableIdentifier aoid)
            {
                this.WriteAssetIdentifier(argument);
                return;
            }

            if (argument is Exception e)
            {
                this.WriteRecurse(ErrorInfoConverter.GetErrorInfo(e));
                return;
            }
            else if (argument is IEnumerable ocol)
            {
                this.WriteEnumerable(ocol);
                return;
            }
            else if (argument is XmlContentSpecifier xmlcs)
            {
                this.WriteValue(argument);
                return;
            }

            if (type.IsArray)
            {
                this.WriteEnumerable((IEnumerable)argument);
                return;
            }

            if (type.IsValueType)
            {
                throw new NotSupportedException(
                    $"E2174-02: [CXWriter] value-type [{type.Name}] not supported.");
            }

            // Descriptors are looked up with a null realm. A type in the set that has no
            // descriptor is written member by member through reflection.
            if (_types.Contains(type))
            {
                SerializationDescriptor desc = null;
                desc = SerializationCache.Instance.GetDescriptor(null, type);
                if (desc == null)
                {
                    this.WriteUndescribedObject(type, argument);
                }
                else
                {
                    this.WriteByDescriptor(argument, type, desc);
                    return;
                }
            }
            else
            {
                // Use the xml serializable protocol where the object supports it.
                if (typeof(IXmlSerializable).IsAssignableFrom(type))
                {
                    // A type outside the set that implements IXmlSerializable writes its own XML
                    // at the current position. Any other object is replaced by an object reference
                    // from ObjectReferenceConverter, which is written by recursing.
                    this.WriteXmlSerializable((IXmlSerializable)argument);
                }
                else
                {
                    WriteRecurse(ObjectReferenceConverter.ToObjectReference(_et, argument));
                }
            }
        }

        /// <summary>
        /// Write via description.
        /// </summary>
        /// <param name="argument"></param>
        /// <param name="type"></param>
        private void WriteByDescriptor(object argument, Type type, SerializationDescriptor desc)
        {
            this.WriteStartType(type, desc);
            // Each descriptor element becomes a member element named after the member, and
            // WriteMember skips default values.
            foreach (SerializationElement member in desc.Elements)
            {
                object value = member.GetValue(argument);
                this.WriteMember(member.Member.Name, member.ElementType, value, member);
            }
            Writer.WriteEndElement();
        }

        /// <summary>
        /// Write with the member and value.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <param name="member"></param>
        private void WriteMember(string name, Type type, object value, SerializationElement member)
        {
            // Default-valued members are omitted entirely, so a missing member element stands for
            // the default value.
            if (!this.IsDefaultValue(type, value))
            {
                this.WriteStartMember(name, member);
                this.WriteRecurse(value);
                Writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Write by reflection.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="argument"></param>
        private void WriteUndescribedObject(Type type, object argument)
        {
            this.WriteStartType(type, null);
            // Only public instance properties and fields are written; methods, events and nested
            // types are skipped by the continue.
            foreach (MemberInfo m in type.GetMembers(BindingFlags.Public | BindingFlags.Instance))
            {
                var name = m.Name;
                object membervalue;
                Type membertype;
                if (m is PropertyInfo prop)
                {
                    membervalue = prop.GetValue(argument);
                    membertype = prop.PropertyType;
                }
                else if (m is FieldInfo fld)
                {
                    membervalue = fld.GetValue(argument);
                    membertype = fld.FieldType;
                }
                else
                {
                    continue;
                }
                this.WriteMember(m.Name, membertype, membervalue, null);
            }
            Writer.WriteEndElement();
        }


        /// <summary>
        /// Determine if a value is default
        /// </summary>
        /// <remarks>Assuming that we do not want to write a "xsi:Nil" for null strings.</remarks>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool IsDefaultValue(Type type, object value)
        {
            if (type.IsValueType)
            {
                // Compares the value with a new default instance, so int 0, bool false or an
                // enum's zero value count as default and are not written.
                return value == null || value.Equals(Activator.CreateInstance(type));
            }
            return value == null;
        }


        /// <summary>
        /// Write an enumeration
        /// </summary>
        /// <param name="enumerable"></param>
        private void WriteEnumerable(IEnumerable enumerable)
        {
            // A byte array becomes a single base64 text element rather than one element per byte.
            if (enumerable is byte[] bytes)
            {
                this.WriteStartPlatform("bytes");
                Writer.WriteBase64(bytes, 0, bytes.Length);
                Writer.WriteEndElement();
                return;
            }

            this.WriteStartPlatform("collection");
            // Elements are written in enumeration order, and null elements become null elements,
            // so positions are preserved.
            foreach (var element in enumerable)
            {
                this.WriteRecurse(element);
            }
            Writer.WriteEndElement();
        }

        /// <summary>
        /// Write the Guid 
        /// </summary>
        /// <param name="argument"></param>
        private void WriteGuid(object argument)
        {
            this.WriteStartPlatform("guid");
            // The default Guid format gives 32 hex digits separated by hyphens.
            Writer.WriteString(((Guid)argument).ToString());
            Writer.WriteEndElement();
        }

        /// <summary>
        /// Fall back to an xml serializable protocol and it writes itself like this.
        /// </summary>
        /// <param name="argument"></param>
        private void WriteXmlSerializable(IXmlSerializable argument)
        {
            // The object writes directly into Writer, with no wrapping element from this class.
            argument.WriteXml(Writer);
        }
    }
}
