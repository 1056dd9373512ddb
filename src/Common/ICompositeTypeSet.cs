using System;
using System.Collections.Generic;

namespace Common
{
    /// <summary>
    /// A type set made of other type sets plus types of its own; see
    /// <see cref="CompositeTypeSetHelper"/> for how they are merged.
    /// </summary>
    public interface ICompositeTypeSet : ITypeSet
    {
        IEnumerable<ITypeSet> GetTypeSets();

        IEnumerable<Type> GetAdditionalTypes();
    }
}
