/*
 * Lists five host-side types in a private static readonly array, fixed when the class is
 * initialized, in the order written.
 */
using DORLERIA;
using System;

namespace DRATAVEL.Configuration.Components
{
    internal class DRATAVEL_HOST_ComponentTypeSet
    {
        private static readonly Type[] _types = new Type[]
        {
            typeof(Network.DRATAVELWebServer),
            typeof(Security.CubeGroupCertificateValidator),
            typeof(Security.CubeHostCertificateResolver),
            typeof(Jobs.CUBE4453JobManager),
            typeof(Security.HostCertificateLoader)
        };
    }
}
