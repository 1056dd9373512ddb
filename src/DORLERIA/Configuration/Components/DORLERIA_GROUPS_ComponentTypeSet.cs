/*
 * Groups the group certificate serializer and factory types in one static, read-only type array.
 */
using System;
using System.Net.NetworkInformation;

namespace DORLERIA.Configuration.Components
{
    class DORLERIA_GROUPS_ComponentTypeSet
    {
        static readonly Type[] _types = new Type[] {
            typeof(DORLERIA.Security.Groups.GroupCertificateSerializer),
            typeof(DORLERIA.Security.Groups.GroupCertificateFactory)
        };

    }
}
