using Security.Interfaces;
using Security.Interfaces.Principals;
using Security.Principals;
using System;
namespace Security.Configuration.Components {
/*
+++START
COMPONENT: SECURITY_REMOTING
EXTENDS: SECURITY
CATEGORIES: Security
DEPENDS: COMMON CRYPTOGRAPHY SECURITY_PROTOCOL SERIALIZATION SERIALIZATION_CODEGEN
BASETYPES: IRemotePrincipalHost KeyStoreSerializationCodeGenerator IRemotePrincipalTerminal PrincipalRemotingHost PrincipalRemotingProxy SecurityRemotingClient RemotePrincipal
DOES: provides security remoting component
+++END
*/
internal class SECURITY_REMOTING_ComponentTypeSet {
    /// <summary>
    /// These types make up the SECURITY_REMOTING component and match the BASETYPES list in the
    /// header above; keep the two lists in step.
    /// </summary>
    private static readonly Type[] _types = new Type[] {
        typeof(IRemotePrincipalHost),
        typeof(KeyStoreSerializationCodeGenerator),
        typeof(IRemotePrincipalTerminal),
        typeof(PrincipalRemotingHost),
        typeof(PrincipalRemotingProxy),
        typeof(SecurityRemotingClient),
        typeof(RemotePrincipal)
    };
}
}
