/*
 * Describes one serializable type: its type tag and a dictionary of its member Elements keyed by
 * member tag. Elements enumerates that dictionary's values.
 */
using System;
using System.Collections.Generic;

namespace Serialization.S4450.TagMap
{
    public class Descriptor
    {
        public                          Descriptor(Type stype, Dictionary<int, Element> map, int tag)
        {
            Tag = tag;
            Map = map;
            ContainerType = stype;
        }
        public Type                     ContainerType { get; }
        public IEnumerable<Element>     Elements => Map.Values;
        public Dictionary<int, Element> Map { get; }
        public int                      Tag { get; }
    }
}
