/*
 * Keeps a private static array of types from the Security and Factory namespaces, built when the
 * class is first used. Unlike the common set, it does not implement ITypeSet and exposes no
 * member.
 */
using System;

namespace QUASADEX.Interfaces
{
	/// <summary>
  /// outdated - do not use.
	/// </summary>
  public class QUASADEXSecurityInterfaceTypeSet
  {
    /// <summary>
    /// Readonly stops reassignment of the field, but not changes to its elements.
    /// </summary>
    static readonly Type[] _types =
    	new Type[]
    	{
    			typeof(Security.ISecurityHandle),
				typeof(Security.IAuthorityConnector),
				typeof(Security.IDomainHandleInitialization),
    			typeof(Security.IObjectWithProtection),
    			typeof(Security.IOpenAuthenticationServiceDriver),
          typeof(Security.IRemotePrincipalManager),

          typeof(Security.IAuthenticationCredentialSession),
          typeof(Security.IPasswordManager),
          typeof(Security.IPairingHandle),
          typeof(Security.IAuthenticationHandle),
          typeof(Security.IAnchorStreamReader),
          
          typeof(Security.IOpenAuthenticationServiceDriver),
          typeof(Factory.ICubeAuthenticationServiceDriver),
          typeof(Factory.IGenericOpenIDAuthenticationServiceDriver),
          typeof(Factory.IGoogleAuthenticationServiceDriver)
      };
  }
}
