using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Identity;

namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts domains from and to the forms the commands use.
    /// </summary>
    public interface IDomainConverter
    {
        DomainSpecifier ConvertToDomainSpecifier(IExecutionContext ec, object argument);

        /// <summary>
        /// Gives the domain part of a qualified name; false when the name has none.
        /// </summary>
        bool TryGetDomainName(string name, out string domain);

        string ConvertToCanonicalName(IExecutionContext ec, DomainSpecifier domain);

        IDomainHandle ConvertToDomainHandle(IExecutionContext ec, object argument);

        DomainStatusResult ConvertHandleToStatusResult(IExecutionContext ec, IDomainHandle handle);

        /// <summary>
        /// A null kind gives the qualifier of the domain manifest.
        /// </summary>
        IQualifier ConvertDomainSpecifierToQualifier(IExecutionContext ec, DomainSpecifier domspec, string kind);
    }
}
