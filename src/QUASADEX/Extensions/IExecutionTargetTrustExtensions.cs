/*
 * Wraps trust commands: fetching the trust collection, qualifying a subject against an intent in
 * an optional context, and installing a platform trust level.
 */
#region Using Directives

using System;
using Common;
using QUASADEX.Interfaces;
using QUASADEX.Commands;
using QUASADEX.Commands.Session;
using QUASADEX.Commands.Trust;
using QUASADEX.Commands.Identity;
using QUASADEX.Language.Syntax;
using svc=System.ComponentModel;
using cfstrust=QUASADEX.Trust;
using System.Collections.Concurrent;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Platform;

#endregion

namespace QUASADEX.Extensions
{
  public static class IExecutionTargetTrustExtensions
  {

    /// <summary>Gets the Trust Collection manager.</summary>
    /// <param name="et">The execution target.</param>
    /// <returns>Returns the trust collection manager.</returns>
    public static ITrustCollection GetTrustCollection(this IExecutionTarget et)
    {
      var cmd = new TrustGetCommand();
      et.ExecuteExtract<ITrustCollection>( out var tr, cmd );
      return tr;
    }

    public static cfstrust.ResolutionStatement QualifyTrust( this IExecutionTarget et, object subject, object intent, object context = null )
    {
      cfstrust.ResolutionStatement truststmnt;
      // The subject goes both to the constructor and to the Subject property; the context stays
      // null unless the caller supplies one.
      et.ExecuteExtract<cfstrust.ResolutionStatement>( out truststmnt, new TrustQualifyCommand( subject, intent) { Context = context, Subject = subject } );
      return truststmnt;
    }

    public static void InstallTrust(this IExecutionTarget et, int level)
    {
      // Installation runs with supervisor rights and without capturing results, and nothing is
      // returned to the caller.
      et.Execute(new PlatformTrustInstallCommand { Level = level },
          new ExecutionOptions { CaptureResults = false, IsSupervisor = true });
    }
  }

}
