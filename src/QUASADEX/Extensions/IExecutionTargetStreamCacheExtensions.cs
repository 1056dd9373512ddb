#region Using Directives

using System;
using Common;
using QUASADEX.Interfaces;
using QUASADEX.Commands;
using QUASADEX.Commands.Session;
using QUASADEX.Commands.Storage;
using QUASADEX.Language.Syntax;
using svc=System.ComponentModel;
using System.IO;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Storage.Parameters;
using QUASADEX.Commands.Storage.Results;

#endregion

namespace QUASADEX.Extensions
{
  /// <summary>
  /// Creates and looks up cache streams through storage buffer requests.
  /// </summary>
  public static class IExecutionTargetStreamCacheExtensions
  {

    /// <summary>Creates a cache stream.</summary>
    /// <param name="et">The execution target.</param>
    /// <param name="requestor">The buffer requestor.</param>
    /// <param name="unprotected">If <c>true</c> then local memory caching is unprotected.</param>
    /// <param name="sizehint">The volume size hint.</param>
    /// <param name="persist">If <c>true</c> then the stream must be backed by persisted cache entries.</param>
    /// <returns>Returns the cache stream.</returns>
    public static Stream CreateCacheStream(
      this IExecutionTarget et, object requestor, bool unprotected, long sizehint = 0, bool persist = false )
    {
      // The unprotected argument is negated into ProtectionRequired; the parameter
      // name is the opposite of the property name.
      return et.CreateCacheStream(
        requestor, new StorageCacheStreamParameters
        {
          EstimatedSize = sizehint, ProtectionRequired = !unprotected, PhysicallyBacked = persist
        }
      );
    }

    /// <summary>Creates a cache stream.</summary>
    /// <param name="et">The execution target.</param>
    /// <param name="requestor">The buffer requestor.</param>
    /// <param name="p">The caching parameters.</param>
    /// <returns>Returns the cache stream.</returns>
    public static Stream CreateCacheStream( this IExecutionTarget et, object requestor, StorageCacheStreamParameters p )
    {
      // A bool requestor throws NotImplementedException, which catches a flag passed in the
      // requestor position.
      if( requestor is bool )
        throw new NotImplementedException( 
          "R2224-02: TODO: bool argument to [CreateCacheStream]."
        );

      et.ExecuteExtract<Stream>( out var rc, new StorageCacheBufferRequest
      { 
        Requestor = requestor,
        Parameters = p
      } );
      return rc;
    }

    /// <summary>Looks up a cache stream.</summary>
    /// <param name="et">The execution target.</param>
    /// <param name="requestor">The buffer requestor.</param>
    /// <param name="contentkey">The content key.</param>
    /// <param name="getcontent">Supplies the content when it is not cached.</param>
    /// <param name="persist">If <c>true</c> then the cache entry should be persisted.</param>
    /// <param name="forcevalidate">If <c>true</c> then the cache entry is validated.</param>
    /// <returns>Returns the cache stream.</returns>
    public static Stream LookupCacheStream(
      this IExecutionTarget et, object requestor, byte[] contentkey, Func<object, Stream> getcontent = null,
      bool persist = false, bool forcevalidate = false )
    {
      // If the entry is not cached, getcontent supplies the content; null leaves that case to the
      // command.
      return et.ExecuteExtract<Stream>( new StorageCacheLookupRequest
      {
        ContentKey = contentkey,
        GetContent = getcontent,
        ShouldPersist = persist,
        ForceValidate = forcevalidate,
        Requestor = requestor
      } );
    }
  }
}
