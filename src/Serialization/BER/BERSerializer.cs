using System;
using System.Collections.Generic;
using System.Linq;

namespace Serialization.BER
{
    /// <summary>
    /// Serializes objects of a type collection: an object becomes a node with its type's
    /// APPLICATION tag, holding one CONTEXT-tagged node per member value.
    /// </summary>
    public class BERSerializer : IBERSerializerContext
    {
        private readonly BERSerializationTypeCollection _types;

        public BERSerializer(IEnumerable<Type> types) : this(new BERSerializationTypeCollection(types))
        {
        }

        public BERSerializer(BERSerializationTypeCollection types)
        {
            _types = types;
        }

        public virtual byte[] Serialize(object m)
        {
            return SerializeToNode(m).GetOuterBytes();
        }

        public virtual object Deserialize(byte[] buffer)
        {
            return DeserializeFromNode(BERNode.Parse(buffer));
        }

        public BERNode SerializeToNode(object value)
        {
            var descriptor = _types.GetDescriptor(value.GetType());
            var node = new BERNode(descriptor.Tag);
            foreach (var element in descriptor.Elements)
            {
                element.AppendTo(this, node, value);
            }
            return node;
        }

        /// <summary>
        /// Members without an element keep the value the type's constructor gives them; an element
        /// that the type does not declare fails.
        /// </summary>
        public object DeserializeFromNode(BERNode node)
        {
            var descriptor = _types.GetDescriptor(node.Tag);
            var value = Activator.CreateInstance(descriptor.Type, true);
            foreach (var child in node.Nodes)
            {
                var element = descriptor.Elements.FirstOrDefault(e => e.Tag == child.Tag)
                    ?? throw new BERException($"E2063-13: BER tag {child.Tag} is not a member of [{descriptor.Type.Name}].");
                element.Member.SetValue(value, element.ParseFrom(this, child));
            }
            return value;
        }
    }
}
