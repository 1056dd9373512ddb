using System;
using System.Collections.Generic;

namespace Serialization.BER
{
    /// <summary>
    /// A registered type: its APPLICATION tag and its tagged members, in tag number order.
    /// </summary>
    public class BERTypeDescriptor
    {
        public Type Type;

        public Tag Tag;

        public readonly List<BERElementDescriptor> Elements = new List<BERElementDescriptor>();
    }
}
