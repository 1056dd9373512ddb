using QUASADEX.Commands.Platform.Specifiers;
using Common;
using Common.Logging;
using System.Security.Cryptography.X509Certificates;

namespace QUASADEX.Commands.Platform.Specifiers
{
    /// <summary>
    /// This adds no members; the type alone marks an app-settings key as opposed to a connection
    /// string.
    /// </summary>
    public class AppSettingsParameterIdentifier : ConfigurationParameterIdentifier
    {
    }

    public class ConnectionStringParameterIdentifier : ConfigurationParameterIdentifier
    {
    }

    // This is at the platform level since the service itself has all its specifiers handled as a single 
    // name for any service of that type, even though it takes a argument exchangeable like argument for creating the
    // object. This is in contrast to a contingent service or a sessionless service instance, which is usually named
    // for the host in the case of a contingent service, or for a service-session in the case of a sessionless as it is created.

    public abstract class PlatformServiceSpecifier : Specifier
    {
    }

    /// <summary>
    /// This has no fields, so the keyword alone identifies the service.
    /// </summary>
    [SyntaxSpecification]
    public sealed class HomeBaseSpecifier : PlatformServiceSpecifier
    {
    }

    [SyntaxSpecification]
    public sealed class DefaultStorageServiceSpecifier : PlatformServiceSpecifier
    {
    }
}
