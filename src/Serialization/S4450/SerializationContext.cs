using System;
using System.IO;
using System.Linq;
using Serialization.S4450.Exceptions;

namespace Serialization.S4450
{
    /// <summary>
    /// One serialization or deserialization run: the serializer whose tag map applies, and the
    /// writer or reader the elements use.
    /// </summary>
    public class SerializationContext
    {
        public SerializationContext(S4450SerializerBase serializer, BinaryWriter writer)
        {
            Serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
            Writer = writer ?? throw new ArgumentNullException(nameof(writer));
        }

        public SerializationContext(S4450SerializerBase serializer, BinaryReader reader)
        {
            Serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
            Reader = reader ?? throw new ArgumentNullException(nameof(reader));
        }

        public S4450SerializerBase Serializer { get; }

        public SerializationTagMap Map => Serializer.Map;

        public BinaryWriter Writer { get; }

        public BinaryReader Reader { get; }

        /// <summary>
        /// Writes the object's type tag, its members that hold other than default values, and the
        /// end tag 0; a null object is the tag 0 alone.
        /// </summary>
        public void WriteObject(object value)
        {
            if (value == null)
            {
                Writer.WriteVarInt32(0);
                return;
            }

            var descriptor = Map.GetDescriptor(value.GetType());
            Writer.WriteVarInt32(descriptor.Tag);

            foreach (var element in descriptor.Elements.OrderBy(e => e.Tag))
            {
                var member = element.Member.GetValue(value);
                if (!S4450SerializerBase.IsDefault(member))
                {
                    Writer.WriteVarInt32(element.Tag);
                    element.Write(this, element, member);
                }
                else if (!element.Optional)
                {
                    throw new DataElementRequiredException("E4450-21: element " + element.Name + " of [" + descriptor.ContainerType.Name + "] required.");
                }
            }

            Writer.WriteVarInt32(0);
        }

        public object ReadObject()
        {
            var tag = Reader.ReadVarInt32();
            if (tag == 0)
                return null;

            var descriptor = Map.GetDescriptor(tag);
            var result = Activator.CreateInstance(descriptor.ContainerType, true);

            while ((tag = Reader.ReadVarInt32()) != 0)
            {
                if (!descriptor.Map.TryGetValue(tag, out var element))
                    throw new InvalidTagException("E4450-22: member tag " + tag + " was not found in [" + descriptor.ContainerType.Name + "].");

                element.Member.SetValue(result, element.Read(this, element));
            }

            return result;
        }
    }
}
