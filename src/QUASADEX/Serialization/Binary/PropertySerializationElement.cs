/*
 * Adapts a reflected property to the serialization element contract, so reads, writes and the
 * element type all go through the wrapped PropertyInfo.
 */
using System;
using System.Reflection;

namespace QUASADEX.Serialization.Binary
{
    class PropertySerializationElement : SerializationElement
    {
        public PropertyInfo Property
        {
            get;
            private set;
        }

        /// <summary>
        /// Reports the property's declared type, not the runtime type of its current value.
        /// </summary>
        public override Type ElementType => Property.PropertyType;

        public override object GetValue(object o)
        {
            return Property.GetValue(o);
        }

        public override void SetValue(object o, object value)
        {
            // The wrapped property needs a set accessor, or reflection throws here.
            Property.SetValue(o, value);
        }

        public PropertySerializationElement(PropertyInfo info) : base(info)
        {
            Property = info;
        }
    }
}
