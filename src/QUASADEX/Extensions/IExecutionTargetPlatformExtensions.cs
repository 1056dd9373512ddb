#region Using Directives

using System;

using QUASADEX.Interfaces;
using QUASADEX.Commands;
using QUASADEX.Commands.Platform;
using QUASADEX.Commands.Identity;
using QUASADEX.Language.Syntax;
using svc=System.ComponentModel;
using QUASADEX.Trust;
using QUASADEX.Language.Commands;
using QUASADEX.Commands.Platform.Conditions;
using QUASADEX.Commands.Catalog;

#endregion

namespace QUASADEX.Extensions
{
  /// <summary>Provides general system access extension members.</summary>
  public static class IExecutionTargetPlatformExtensions
  {
    #region Methods

    /// <summary>Gets the platform manager.</summary>
    /// <param name="et">The execution target.</param>
    /// <returns>Returns the platform manager.</returns>
    public static IPlatformManager GetPlatformManager(this IExecutionTarget et)
    {
      return et.ExecuteExtract <IPlatformManager>( new PlatformManagerGetCommand() );
    }

    /// <summary>Gets a platform directory.</summary>
    /// <param name="et">The execution target.</param>
    /// <param name="spec">The specifications.</param>
    /// <returns>Returns the directory specification.</returns>
    public static string GetPlatformDirectory(this IExecutionTarget et, PlatformDirectorySpecifier spec)
    {
      return et.ExecuteExtract <string>(
        new PlatformDirectoryGetCommand { Specifier = spec } );
    }

    /// <summary>Gets the default domain specifier.</summary>
    /// <param name="et">The execution target.</param>
    /// <param name="nothrow">If true then no exception.</param>
    /// <returns>Returns the domain specifier.</returns>
    /// <exception cref="InvalidOperationException">E2211-08: home domain was not specified.</exception>
    public static DomainSpecifier GetDefaultDomainSpecifier(this IExecutionTarget et, bool nothrow = false)
    {
      // With nothrow, a missing home domain returns null instead of throwing.
      var cdi = et.ExecuteExtract<CatalogDomainInfo>( new PlatformDomainGetCommand() );
      if( null == cdi.Domain )
        if( nothrow ) return null;
        else throw new InvalidOperationException( "E2211-08: home domain was not specified." );
      return new InternetDomainSpecifier( cdi.Domain );
    }
    /// <summary>Determines whether the domain is local or remote.</summary>
    /// <param name="et">The execution target.</param>
    /// <param name="domainname">The domain name</param>
    /// <returns><c>true</c> if local.</returns>
    public static bool IsHomeDomain(this IExecutionTarget et, string domainname)
    {
      var cmd = new PlatformDomainGetCommand{ WithNoStorage = true};
      var cdi = et.ExecuteExtract <CatalogDomainInfo>( cmd );
      // The comparison ignores case, and a null name matches a null domain.
      return StringComparer.InvariantCultureIgnoreCase.Compare( domainname, cdi.Domain ) == 0;
    }

    /// <summary>
    /// Evaluates the administrator condition as a boolean result.
    /// </summary>
    public static bool IsPlatformAdministrator(this IExecutionTarget et)
    {
      var cmd = new EvaluateCommand
      {
        Argument = new PlatformIsAdministratorCondition()
      };

      return et.ExecuteExtract<bool>( cmd );
    }
    #endregion
  }
}
