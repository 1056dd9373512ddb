/*
 * Gathers the DAV namespace type and its client type into one static list of types.
 */
using DORLERIA.Web.DAV;
using System;


namespace DORLERIA.Configuration.Components
{
    class DORLERIA_DAV_ComponentTypeSet
    {
        private static readonly Type[] _types = new Type[] {
            typeof(DAVNamespace),
            typeof(DAVNamespaceClient)
        };

    }
}
