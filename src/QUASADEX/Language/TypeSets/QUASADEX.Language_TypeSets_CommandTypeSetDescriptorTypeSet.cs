/*
 * Yields the entry and container descriptor types that CommandTypeSetParser loads into its
 * production cache.
 */
using System;
using System.Collections.Generic;

using Common;

namespace QUASADEX.Language.TypeSets
{
    public class CommandTypeSetDescriptorTypeSet : ITypeSet
    {
        public IEnumerable<Type> GetTypes()
        {
            yield return typeof(CommandTypeDescriptor);
            yield return typeof(CommandTypeSetDescriptor);
        }
    }
}
