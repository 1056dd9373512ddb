/*
 * Describes what a replicator works with: the collection URI and key, the repository, the security
 * context and a service provider. It also registers and looks up collection protection keys.
 */
using System;
using System.Security.Cryptography;
using Security.Context;

using DORLERIA.Security;
using DORLERIA.Security.Collections;
using DORLERIA.Diagnostics;
using DORLERIA.Security.Data;

namespace DORLERIA.Replication.Abstract
{
  public interface IReplicatorContext
  {
    byte[] CollectionKey { get; }
    string CollectionURI { get; }
    bool IsCPKAvailable { get; }
    bool IsPublic { get; }
    IRepositoryLocator Repository { get; }
    ISecurityContext Security { get; }
    IServiceProvider WSBUS { get; }

    void RegisterCPK( CollectionProtectionKeySet keyset ); 
    /// <summary>
    /// Looks up a single key by its identifier string, whereas registration takes a whole key set.
    /// </summary>
    ICollectionProtectionKey LookupCPK( string keyid );
  }
}
// EOF
