using System;
using System.Collections.Generic;

namespace Common
{
    /// <summary>
    /// Lists the types a library hands out, for serialization, parsing and the object factory.
    /// </summary>
    public interface ITypeSet
    {
        IEnumerable<Type> GetTypes();
    }
}
