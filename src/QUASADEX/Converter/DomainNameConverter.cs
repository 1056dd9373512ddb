using System;
using Common;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Identity;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;

namespace QUASADEX.Converter
{
    /// <summary>
    /// The domain of a qualified name: what follows the '@' of an email name, a host name without
    /// its first label. The conversions to domain handles, statuses and qualifiers are not here.
    /// </summary>
    public class DomainNameConverter : IDomainConverter
    {
        public bool TryGetDomainName(string name, out string domain)
        {
            domain = null;
            if (NameValidation.ValidateEmailName(name))
                domain = name.Substring(name.IndexOf('@') + 1);
            else if (NameValidation.ValidateHostName(name))
                domain = name.Substring(name.IndexOf('.') + 1);
            return domain != null;
        }

        public DomainSpecifier ConvertToDomainSpecifier(IExecutionContext ec, object argument) => throw Unsupported();
        public string ConvertToCanonicalName(IExecutionContext ec, DomainSpecifier domain) => throw Unsupported();
        public IDomainHandle ConvertToDomainHandle(IExecutionContext ec, object argument) => throw Unsupported();
        public DomainStatusResult ConvertHandleToStatusResult(IExecutionContext ec, IDomainHandle handle) => throw Unsupported();
        public IQualifier ConvertDomainSpecifierToQualifier(IExecutionContext ec, DomainSpecifier domspec, string kind) => throw Unsupported();

        static NotSupportedException Unsupported() => new NotSupportedException("E5252-01: domain conversion was not supported.");
    }
}
