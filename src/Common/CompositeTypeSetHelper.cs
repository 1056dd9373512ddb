using System;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    /// <summary>
    /// Helpers to use ICompositeTypeSet and ITypeSet.
    /// </summary>
    public static class CompositeTypeSetHelper
    {
        /// <summary>
        /// Allows iterating element types of a set including elements that are sets.
        /// </summary>
        /// <param name="composite"><see cref="ICompositeTypeSet"/>.</param>
        [GeneratorIgnore]
        public static IEnumerable<Type> GetAllTypes ( this ICompositeTypeSet composite )
        {
            // Only direct member sets are read here, one level deep, followed by the composite's
            // own extra types.
            foreach ( var s in composite.GetTypeSets () )
            {
                foreach ( var t in s.GetTypes () )
                {
                    yield return t ;
                }
            }
            foreach(var t in composite.GetAdditionalTypes ( ))
            {
                yield return t;
            }
        }

        /// <summary>
        /// Gets a recursive enumerator that iterates through a hierarchy of type sets.
        /// </summary>
        /// <param name="argument"><see cref="ITypeSet"/> that is being unrolled into constituent sets.</param>
        /// <returns>Collection of <see cref="ITypeSet"/>.</returns>
        [GeneratorIgnore]
        public static IEnumerable<ITypeSet> GetAllTypeSets ( this ITypeSet argument )
        {
            // Depth-first walk with an explicit stack of enumerators instead of recursion; leaf
            // sets are returned when reached, and a composite is returned after all its children.
            var stack = new Stack<IEnumerator<ITypeSet>> () ;
            var it = (IEnumerator<ITypeSet>) new List<ITypeSet>{argument}.GetEnumerator();
            stack.Push(it);
            while(0 < stack.Count)
            {
                it = stack.Peek () ;
                if(!it.MoveNext ())
                {
                    stack.Pop ();
                    if ( 0 < stack.Count )
                    {
                        // The enumerator under the popped one is still positioned on the composite
                        // that was just finished, so that composite is returned here.
                        yield return stack.Peek ().Current ;
                    }
                    continue;
                }
                var iset = stack.Peek () . Current ;
                var left = (iset as ICompositeTypeSet)?.GetTypeSets () . GetEnumerator () ;
                if(null != left)
                {
                    stack.Push(left);
                    continue;
                }
                else
                {
                    yield return iset;
                }
            }
        }

        /// <summary>
        /// Iteratres all declared types
        /// </summary>
        /// <param name="argument">Type set; composite or simple.</param>
        /// <returns>Declared types.</returns>
        [GeneratorIgnore]
        public static IEnumerable<Type> GetDeclaredTypes ( this ITypeSet argument )
        {
            // For a composite, only its own extra types are returned, not those of its member
            // sets.
            return argument is ICompositeTypeSet composite ? composite.GetAdditionalTypes() : argument.GetTypes();
        }
    }
}
