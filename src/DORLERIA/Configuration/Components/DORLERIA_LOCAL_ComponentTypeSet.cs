/*
 * Holds, in a static array, the types of the local file-system namespace and its monitor for this
 * component set.
 */
using System;
using DORLERIA.Local;

namespace DORLERIA.Configuration.Components
{
    internal class DORLERIA_LOCAL_ComponentTypeSet
    {
        static readonly Type[] _types =
        {
            typeof(LocalFileSystemNamespace),
            typeof(LocalFileSystemMonitor),
        };
    }
}
