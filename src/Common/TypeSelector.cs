using System;

namespace Common
{
    /// <summary>
    /// Tells whether a type is wanted.
    /// </summary>
    public delegate bool TypeSelector(Type type);
}
