/*
 * Lists, in a private static array, the four publication types that form this component type set.
 */
using System;
using DORLERIA.Publications;

namespace DORLERIA.Configuration.Components
{
    class DORLERIA_PUBLICATIONS_ComponentTypeSet
    {
        static readonly Type[] _types = new Type[]
        {
            typeof(IPublicationEnumerator),
            typeof(IPublicationManager),
            typeof(IPublicationService),
            typeof(PublicationOperations),
        };
    }
}
