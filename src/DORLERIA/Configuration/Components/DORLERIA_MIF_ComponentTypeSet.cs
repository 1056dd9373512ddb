/*
 * Lists AONMIF4317 as the only type in this component set.
 */
using System;

using DORLERIA.Management;

namespace DORLERIA.Configuration.Components
{
    class DORLERIA_MIF_ComponentTypeSet
    {
        static readonly Type[] _types = { typeof(AONMIF4317) };
    }
}
