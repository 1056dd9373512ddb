/*
 * Holds a private static, read-only array listing the SynchronizedNamespace type, and has an empty
 * constructor.
 */
namespace DORLERIA.Configuration.Components
{
    using DORLERIA.Namespaces;
    using System;

    internal class DORLERIA_SYNCHRONIZATION_ComponentTypeSet
    {
        public DORLERIA_SYNCHRONIZATION_ComponentTypeSet() { }

        static private readonly Type[] _types = new Type[] { typeof(SynchronizedNamespace) };
    }
}
