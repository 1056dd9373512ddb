#region Using Directives

using System;
using System.Collections.Generic;
using Common;
using QUASADEX.Interfaces;
using QUASADEX.Commands;
using QUASADEX.Commands.Session;
using QUASADEX.Commands.Identity;
using QUASADEX.Exceptions;
using QUASADEX.Language.Syntax;
using svc=System.ComponentModel;
using QUASADEX.Commands.Catalog;
using System.Linq;
using QUASADEX.Commands.Platform;

#endregion

namespace QUASADEX.Extensions
{
  public static class IExecutionTargetSessionExtensions
  {
    /// <summary>Connects the target.</summary>
    /// <param name="et">The execution target.</param>
    /// <param name="locator">The location descriptor.</param>
    /// <param name="credential">The credential argument.</param>
    /// <param name="api">The API object</param>
    /// <returns>Returns a connected execution target.</returns>
    /// <exception cref="SessionConnectException">No end point could be connected.</exception>
    public static IExecutionTarget ConnectTarget(
      this IExecutionTarget et, ServiceLocator locator,
      object credential = null, object api = null)
    {
      // Endpoints are tried in order and the first successful connection wins.
      IExecutionTarget target = null;
      List<Exception> exceptions = new List<Exception>();

      foreach( var endpoint in locator.EndPoints )
      {
        var cmd = new SessionConnectCommand
        {
          ApplicationInterface = api,
          Credential = credential,
          Location = endpoint,
        };
        try
        {
          // A failure records the exception and moves on to the next endpoint.
          et.ExecuteExtract<IExecutionTarget>( out target, cmd );
        }
        catch( Exception ex )
        {
          exceptions.Add(ex);
          continue;
        }

        break;
      }

      // No endpoints, or all failing, ends here; with no endpoints the inner exception is null.
      if(target == null)
      {
        // A single failure is passed on as it is; several are grouped into one AggregateException.
        var ex = exceptions.Count > 1
            ? new AggregateException("E3187-01: multiple session connect errors.", exceptions)
            : exceptions.FirstOrDefault();

        throw new SessionConnectException("E2072-17: remote execution target connection failed.", ex);
      }

      return target;
    }

    /// <summary>Gets the default domain information</summary>
    /// <param name="et">The execution target.</param>
    /// <param name="purpose">Specifies optional domain purpose.</param>
    /// <param name="domain">Filters by domain name.</param>
    /// <returns>Returns default domain information.</returns>
    public static CatalogDomainInfo GetDomainInfo( this IExecutionTarget et, object purpose = null, object domain = null  )
    {
        // Null purpose and domain leave the filters unset.
        var cmd = new PlatformDomainGetCommand { Purpose = purpose, Domain = domain };
        et.ExecuteExtract<CatalogDomainInfo>( out var cdi, cmd );
        return cdi;
    }

    /// <summary>Gets an Asset Sharing Manager.</summary>
    /// <param name="et">The execution target.</param>
    /// <returns>Returns an asset sharing manager.</returns>
    public static IAssetSharingManager GetAssetSharingManager(this IExecutionTarget et )
    {
        et.ExecuteExtract <IAssetSharingManager>( out var mgr, new SessionAssetSharingCommand() );
      return mgr;
    }
  }

}
