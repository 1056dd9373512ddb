/*
 * Lists types in a private static array so this assembly references them; the class itself never
 * reads the array.
 */
using System;
using DORLERIA.Interfaces;

namespace DORLERIA.Configuration.Components
{
    // compile-time linked types
    class DORLERIA_STORE2923_ComponentTypeSet
    {
        public DORLERIA_STORE2923_ComponentTypeSet()
        {
        }

        private static readonly Type[] _types = new Type[]
        {
            typeof(IChangeSetStore),
            typeof(SnapshotCreateParameters)
        };
    }
}
