using System;
using System.Collections.Generic;

namespace Common
{
    /// <summary>
    /// IEnumerable helpers.
    /// </summary>
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Retrieves an item from the collection that has to be the only one in it.
        /// </summary>
        /// <typeparam name="T">Item type.</typeparam>
        /// <param name="c">Collection.</param>
        /// <returns>The only 1st collection item.</returns>
        /// <exception cref="ArgumentException">Collection contains zero or more than one item.</exception>
        public static T TheOneAndOnly<T> (this IEnumerable<T> c )
        {
            // At most two items are read, so long or endless sequences are not fully enumerated;
            // the enumerator is never disposed.
            System.Collections.Generic.IEnumerator<T> it =  c.GetEnumerator();
            if(!it.MoveNext())
            {
                throw new ArgumentException ("E2252-24: collection of ["+ typeof(T).Name +"] is empty.");
            }
            T got=it.Current;
            if(it.MoveNext())
            {
                throw new ArgumentException ("E2252-25: collection of ["+ typeof(T).Name +"] contains more than one element.");
            }
            return got ;
        }
    }
}
