/*
 * Compares prefixes by tag string alone, so two prefixes with the same type and value are equal
 * whatever their origin or path.
 */
namespace Common.ParserFramework.Syntax
{
    using Abstract;
    using System;
    using System.Collections.Generic;

    class PrefixEqualityComparer : IEqualityComparer<IPrefix>
    {
        public bool Equals(IPrefix x, IPrefix y)
        {
            return x.Tag.Equals(y.Tag);
        }

        public int GetHashCode(IPrefix obj)
        {
            return obj.Tag.GetHashCode();
        }
    }
}
