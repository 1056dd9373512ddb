/*
 * Rebuilds an object from a tagged stream. It constructs the container type with its parameterless
 * constructor, then reads pairs of element tag and value until it reads a tag of 0, assigning each
 * value to the member that the descriptor maps the tag to. Members whose tags are absent keep the
 * values the constructor gave them, and tags may arrive in any order.
 */
using System;
using QUASADEX.RuntimeTypes;

namespace QUASADEX.Serialization.Binary
{
    static class CRSerializationReader
    {
        public static object Read(SerializationDescriptor desc, ISerializationReader reader)
        {
            var o = CreateObject(desc.ContainerType);

            long tag;
            while ((tag = reader.ReadNumber()) != 0)
            {
                SerializationElement element;
                // An unknown tag ends the read with an exception, and its value is not skipped.
                if (!desc.TryGetElement(tag, out element))
                {
                    throw new QUASADEX.Exceptions.SerializerException("E2164-35: CR element " + tag + " was not found in descriptor for [" + desc.ID + "].");
                }

                var elementid = reader.ReadNumber();

                object value;
                try
                {
                    var typedserializer = new SerializerSelector().GetSerializer((Attributes.SyntaxIdentifier)elementid, element.ElementType);

                    if (typedserializer != null)
                    {
                        value = typedserializer.Read(reader);
                    }
                    else
                    {
                        // When no typed serializer matches the syntax id, the reader's generic
                        // object decoding handles the value.
                        value = reader.ReadObject(elementid);
                    }
                }
                catch (Exception ex)
                {
                    throw new QUASADEX.Exceptions.SerializerException("E2564-21: CR object [" + desc.ContainerType + "] member [" + element.Member.Name + "] reading error.", ex);
                }

                // Assignment is outside the try, so a value of the wrong type fails here without
                // the member-specific wrapper.
                element.SetValue(o, value);
            }

            return o;
        }

        private static object CreateObject(Type type)
        {
            try
            {
                return Activator.CreateInstance(type);
            }
            catch (Exception ex)
            {
                throw new QUASADEX.Exceptions.SerializerException("E2269-26: CR type [" + type + "] was not constructed.", ex);
            }
        }
    }
}
