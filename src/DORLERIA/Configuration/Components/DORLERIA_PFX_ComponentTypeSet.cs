/*
 * Lists, in one private static array, the security types that make up the PFX component set, from
 * certificate managers and validators to key utilities and the group certificate factory.
 */
using System;

namespace DORLERIA.Configuration.Components
{
    class DORLERIA_PFX_ComponentTypeSet
    {
        /// <summary>
        /// Each entry is a typeof reference, so the list names the types without creating any
        /// instance of them.
        /// </summary>
        static readonly Type[] _types = new Type[]
        {
            typeof(Security.PfxProtectionService),
            typeof(Security.PfxSecurityCredential),
            typeof(Security.DORLERIACertificateManager),
            typeof(Security.DeviceCertificateManager),
            typeof(Security.PfxCredentialExtensions),
            typeof(Security.Data.SecurityContainerResult),
            typeof(Security.P4671AuthorityClient),
            typeof(Security.P4671CertificateRequest),
            typeof(Security.PfxCertificateValidator),
            typeof(Security.X509ValidatorFactory),
            typeof(Security.X509KeyExtensions),
            typeof(Security.PrivateKeyUtility),
            typeof(Security.Groups.GroupCertificateFactory)
        };
    }
}
