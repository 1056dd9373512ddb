/*
 * Obtains the default router by executing a router configuration command with setup execution
 * options.
 */
#region Using Directives

using System;

using QUASADEX.Interfaces;
using QUASADEX.Commands;
using QUASADEX.Commands.Platform;
using QUASADEX.Commands.Identity;
using QUASADEX.Language.Syntax;
using svc=System.ComponentModel;
using Common;
using QUASADEX.Trust;
using QUASADEX.Language.Commands;
using QUASADEX.Commands.Platform.Conditions;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Routing;

#endregion

namespace QUASADEX.Extensions
{
  /// <summary>Provides general system access extension members.</summary>
  public static class IExecutionTargetRouterExtensions
  {
    /// <summary>Gets a default router.</summary>
    /// <param name="et">The execution target.</param>
    /// <returns>Returns the router.</returns>
    public static IRouter GetDefaultRouter(this IExecutionTarget et)
    {
      try
      {
        et.ExecuteExtract<IRouter>( out var r, new RouterConfigureCommand
        {
        }, ExecutionOptions.Setup );
        return r;
      }
      catch( Exception e )
      {
        // Any failure is logged as a warning with a summary of the exception and becomes a null
        // return, so callers must check for null instead of catching.
        Log.Warning( "W2147-14: unable to obtain default router:\n{0}", e.ToSummaryString() );
        return null;
      }
    }
  }
}
