using QUASADEX.Attributes;
using System.Linq;

namespace QUASADEX.Commands.Identity.Sources
{
    /// <summary>
    /// Abstract specifier of an identity information source
    /// </summary>
    public abstract class InformationSourceSpecifier : Specifier
    {
    }

    /// <summary>
    /// Information from the configuration
    /// </summary>
    [SpecifierPriority(1)]
    public class ConfigurationInformationSourceSpecifier : InformationSourceSpecifier
    {
    }

    /// <summary>
    /// Information from the platform
    /// </summary>
    [SpecifierPriority(2)]
    public class PlatformInformationSourceSpecifier : InformationSourceSpecifier
    {
    }

    /// <summary>
    /// Information from an external source
    /// </summary>
    [SpecifierPriority(3)]
    public sealed class ExternalInformationSourceSpecifier : InformationSourceSpecifier
    {
    }

    /// <summary>
    /// Information from a catalog
    /// </summary>
    [SpecifierPriority(4)]
    public class CatalogInformationSourceSpecifier : InformationSourceSpecifier
    {
    }

    /// <summary>
    /// Information from the web
    /// </summary>
    [SpecifierPriority(5)]
    public class WebInformationSourceSpecifier : InformationSourceSpecifier
    {
    }

    /// <summary>
    /// Default information source
    /// </summary>
    public class DefaultInformationSourceSpecifier : InformationSourceSpecifier
    {
    }

    /// <summary>
    /// Information from the parent
    /// </summary>
    public class ParentInformationSourceSpecifier : InformationSourceSpecifier
    {
    }
}
