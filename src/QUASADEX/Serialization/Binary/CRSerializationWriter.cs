using System;
using System.Linq;
using QUASADEX.RuntimeTypes;

namespace QUASADEX.Serialization.Binary
{
    /// <summary>
    /// Writes each non-null element as its tag followed by the value, in tag order, then the end
    /// tag 0.
    /// </summary>
    static class CRSerializationWriter
    {
        public static void Write(object o, SerializationDescriptor desc, ISerializationWriter writer)
        {
            foreach (var e in desc.Elements)
            {
                var v = e.GetValue(o);
                // Null values are omitted; on reading they keep whatever the
                // constructor set, which may differ from null. Default values are written.
                if (v == null) continue;
                var type = v.GetType();
                if (type != e.ElementType)
                {
                    if (! e.ElementType.IsAssignableFrom(type))
                    {
                        // Only logged; the value is still written with its own type.
                        Common.Log.Warning("R3566-05: CR serializer element value-type mismatch [" + desc.ContainerType + "].");
                    }
                }
                writer.WriteNumber(e.Index);
                writer.WriteObject(v);
            }

            writer.WriteNumber(0);
        }
    }
}
