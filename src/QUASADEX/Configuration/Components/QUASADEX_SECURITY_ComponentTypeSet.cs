using System;
using System.Collections.Generic;

namespace QUASADEX.Configuration.Components
{
    using QUASADEX.Anchors;
    using QUASADEX.Anchors.Operations;
    using QUASADEX.Commands.Security;
    using QUASADEX.Identity;
    using QUASADEX.Interfaces;
    using QUASADEX.Operations;
    using QUASADEX.Security;
    using QUASADEX.Security.Authority;
    using QUASADEX.Security.Connectors;
    using QUASADEX.Security.Containers;
    using QUASADEX.Security.Operations;
    using QUASADEX.Security.Permissions;
    using QUASADEX.Security.Remoting;
    using QUASADEX.Security.Schema;
    using Common;

    /// <summary>
    /// This type set identifies the core security types that export as components as well as their built-in dependencies.
    /// </summary>
    /// <remarks>
    /// Dependency types must be identified whether public or private since the mechanism that creates the component also
    /// needs to resolve any embedded dependencies, for example in the constructor or creation method.
    /// <para>For purpose of cache serialization dependency components need to be listed as they are referential to the
    /// directly referenced component.
    /// </para>
    /// </remarks>
    public class QUASADEX_SECURITY_ComponentTypeSet : ITypeSet
    {
        /// <summary>
        /// Return the set of types that are to be registered by the object factory.
        /// </summary>
        public IEnumerable<Type> GetTypes()
        {
            // Every call returns the same static array instance.
            return _types;
        }

        /// <summary>
        /// Defines the manifest of types that are registered with the object factory.
        /// </summary>
        private static readonly Type[] _types = new Type[]
        {
            // PRINCIPAL NAME VALIDATORS

            typeof(PrincipalNameValidator),
            
            // AUTHENTICATION DATA VALIDATORS

            typeof(AuthenticationDataValidator),
            
            // KEYSTORE HANDLES

            typeof(KeyStoreHandle),
            typeof(KeyStorePrincipalHandle),
            typeof(global::Security.KeyStoreCollection),

            typeof(LocalKeyStoreContainer),
            typeof(RemoteKeyStoreContainer),

            // AUTHORITY

            typeof(AuthorityHandle),
            
            typeof(AuthorityController),
            typeof(AnchorController),
            typeof(AuthenticationController),
            typeof(CredentialController),
            typeof(IdentityController),
            typeof(KeyStoreController),
            typeof(SecurityController), 
            typeof(ActivationController), 
            typeof(DomainAcquisitionController),

            // Authority Log

            typeof(AuthorityLogDatabaseHandle),
            typeof(AuthorityLogRedirectHandle),

            // KEY EXCHANGE

            typeof(EncryptionKeyContext),    
            typeof(EncryptionReader),    

            // PERMISSION SET

            typeof(PermissionSet),

            // AUTHORITY CONNECTORS

            typeof(DirectAuthorityConnector),
            typeof(ExecutionTargetAuthorityConnector),
            typeof(RemoteAuthorityConnector),

            // SCHEMA

            typeof(AuthorityLogDatabaseSchemaTemplate),
            typeof(AnchorCreateOperation), 
            typeof(EncryptionCreateOperation), 
            typeof(KeyExchangeOperation),     

            // STREAMS

            typeof(AnchorStreamReader),

            typeof(PasswordContext),
            typeof(PasswordManager),
            
            typeof(RemotePrincipalHandle),   
            typeof(PasswordHashComputer),        

            // VALIDATORS

            typeof(ExpirationValidator),

        };
    }
}
