#region Using Directives


using QUASADEX.Interfaces;
using QUASADEX.Commands;
using QUASADEX.Commands.Trust;
using QUASADEX.Commands.Parser;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Network;
using QUASADEX.Language.Syntax;
using QUASADEX.Commands.Session;
using QUASADEX.Language.Commands;
using QUASADEX.Commands.Namespace;
using cfstrust=QUASADEX.Trust;
using QUASADEX.Language.Arithmetics;
using cfsid=QUASADEX.Commands.Identity;
using ccc=QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Platform;
using QUASADEX.Commands.Workspace;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Routing;
using QUASADEX.Commands.Cube;
using QUASADEX.Commands.Namespace.Parameters;
using QUASADEX.Commands.Namespace.Locators;
using QUASADEX.Commands.Errors;
using QUASADEX.Converter;
using QUASADEX.Commands.Platform.Conditions;
using QUASADEX.Commands.Storage.Parameters;
using QUASADEX.Commands.Storage;
using QUASADEX.Commands.Namespace.Results;
using static QUASADEX.Extensions.IExecutionTargetExecuteExtensions;
using QUASADEX.Commands.Mail;
using Communication.Interfaces;
using static Common.StringExtensions;
using Common;
using DORLERIA.Namespaces;

#endregion

namespace QUASADEX.Extensions
{
  /// <summary>
  /// Identity, certificate, domain and service lookups, each wrapping a single command sent to the
  /// execution target and extracting one typed result.
  /// </summary>
  public static class IExecutionTargetIdentityExtensions
  {
    /// <summary>Gets the Identity Manager.</summary>
    /// <param name="et">The execution target.</param>
    /// <returns>Returns the identity manager.</returns>
    public static IIdentityManager GetIdentityManager(this IExecutionTarget et)
    {
      // The manager is whatever the target returns for the get command; this method keeps no
      // instance of its own.
      return et.ExecuteExtract <IIdentityManager>( new IdentityManagerGetCommand() );
    }

        /// <summary>Loads a certificate.</summary>
        /// <param name="et">The execution target.</param>
        /// <param name="argument">The certificate argument.</param>
        /// <param name="keystore">Keystore argument.</param>
        /// <returns>Returns the principal handle.</returns>
    public static IPrincipalHandle LoadCertificate(this IExecutionTarget et, object argument, object keystore = null)
    {
      // A null keystore is passed through unchanged, so the command decides how to handle a
      // missing keystore.
      return et.ExecuteExtract<IPrincipalHandle>( new CertificateLoadCommand { Certificate = argument, KeyStore = keystore } );
    }
    /// <summary>Resolves a domain.</summary>
    /// <param name="et">The execution target.</param>
    /// <param name="argument">The domain argument.</param>
    /// <param name="invalidate">If true, the domain is requeried.</param>
    /// <param name="nowait">If true, the resolution does not wait.</param>
    /// <returns>Returns the domain handle.</returns>
    public static IDomainHandle ResolveDomain( this IExecutionTarget et, object argument, bool invalidate = false, bool nowait = false )
    {
      // The invalidate flag is mapped onto the command's Requery property.
      return et.ExecuteExtract<IDomainHandle>( new DomainManifestResolveCommand { Requery = invalidate, Domain = argument, NoWait = nowait } );
    }
    /// <summary>Resolves an identity.</summary>
    /// <param name="et">The execution target.</param>
    /// <param name="argument">The identity argument.</param>
    /// <param name="scope">The resolution scope.</param>
    /// <param name="actor">Any following actor.</param>
    /// <returns>Returns the principal handle.</returns>
    public static IPrincipalHandle ResolveIdentity(
      this IExecutionTarget et, object argument, ResolutionScope scope = null, object actor = null )
    {
      // Scope and actor may be null; both are copied into the command as given.
      var cmdrslv = new IdentityResolveCommand { Name = argument, Scope = scope, Actor = actor };
      return et.ExecuteExtract<IPrincipalHandle>( cmdrslv );
    }
    /// <summary>Sets the default identity.</summary>
    /// <param name="et">The execution target.</param>
    /// <param name="argument">The user argument.</param>
    public static void SetDefaultIdentity(this IExecutionTarget et, object argument)
    {
      // No execution options are supplied and the result is discarded.
      et.Execute(new IdentitySetDefaultCommand {Identity = argument}, null);
    }
    /// <summary>Gets a domain service.</summary>
    /// <param name="et">The execution target.</param>
    /// <param name="ds">The DomainServiceSpecifier.</param>
    /// <returns>Returns the service locator.</returns>
    public static ServiceLocator GetDomainService(this IExecutionTarget et, DomainServiceSpecifier ds )
    {
      return et.ExecuteExtract<ServiceLocator>( new DomainServiceInquiryCommand { Specifier = ds } );
    }
    /// <summary>Gets a domain service.</summary>
    /// <param name="et">The execution target.</param>
    /// <param name="domspec">The domain specifier.</param>
    /// <param name="service">The service specifier.</param>
    /// <returns>Returns the service locator.</returns>
    public static ServiceLocator GetDomainService(this IExecutionTarget et, DomainSpecifier domspec,
      ServiceSpecifier service)
    {
      // Builds the combined specifier and delegates, so both overloads send the same inquiry
      // command.
      return GetDomainService(et, new DomainServiceSpecifier {Domain = domspec, Specifier = service});
    }
  }
}
