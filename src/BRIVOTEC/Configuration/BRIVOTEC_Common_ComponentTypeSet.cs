/*
 * Keeps a private static list of eleven types, gathered from the Diagnostics, Exceptions, Network
 * and Security namespaces imported below.
 */
#region BRIVOTEC.Common/Configuration/BRIVOTEC_Common_ComponentTypeSet.cs
namespace BRIVOTEC.Configuration
{
    using System;
    using Diagnostics;
    using Exceptions;
    using Network;
    using Security;

    internal class BRIVOTEC_Common_ComponentTypeSet
    {
        /// <summary>
        /// Each entry is a typeof reference to a type declared in one of the imported namespaces,
        /// so this class refers to all four.
        /// </summary>
        private static readonly Type[] _types =
        {
            typeof(DebugVerifier),
            typeof(ConsensusClientTraceFlag),
            typeof(CubeMifTraceFlag),
            typeof(ServiceResolutionException),
            typeof(ServicePublicationException),
            typeof(NetworkCertificateException),
            typeof(MessageKind),
            typeof(ConsensusStateTraceFlag),
            typeof(ContingentException),
            typeof(ManifestNotFoundException),
            typeof(CubeNetPublicKeyInfo),
        };

    }
}
#endregion
