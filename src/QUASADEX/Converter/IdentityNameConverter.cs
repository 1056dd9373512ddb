using System;
using System.Collections.Generic;
using Common;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Results;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;

namespace QUASADEX.Converter
{
    /// <summary>
    /// The selector of a qualified name: an email name as its local part in its domain, a host
    /// name as its first label in the rest. The other identity conversions are not here.
    /// </summary>
    public class IdentityNameConverter : IIdentityConverter
    {
        public IdentitySelector ConvertToSelector(object argument)
        {
            switch (argument)
            {
                case IdentitySelector selector:
                    return selector;
                case string name when NameValidation.ValidateEmailName(name):
                    return new EmailIdentitySelector(name);
                case string name when NameValidation.ValidateHostName(name):
                    var dot = name.IndexOf('.');
                    return new HostIdentitySelector { Name = name.Substring(0, dot), Domain = new DomainIdentitySelector(name.Substring(dot + 1)) };
                default:
                    throw new ArgumentException("E5252-02: identity [" + argument + "] was not accepted.");
            }
        }

        public IIdentityReference ConvertToIdentityReference(object argument) => throw Unsupported();
        public string NormalizeQualifiedName(string name) => throw Unsupported();
        public IEnumerable<IdentitySelector> ConvertToSelectorList(IExecutionContext ec, object argument) => throw Unsupported();
        public string ConvertToCanonicalName(IdentitySelector selector) => throw Unsupported();
        public IEnumerable<IdentityLocator> ConvertSelectorToLocator(IExecutionContext ec, IdentitySelector selector) => throw Unsupported();
        public IEnumerable<IdentityLocator> ConvertToIdentityLocatorCollection(IExecutionContext ec, object argument) => throw Unsupported();
        public IPrincipalHandle ConvertIdentityLocatorToPrincipalHandle(IExecutionContext ec, IdentityLocator locator, IKeyStoreHandle store, bool forceCreate = false) => throw Unsupported();
        public object SelectServiceLocator(IExecutionContext ec, IdentityLocatorCollection locators, Type service) => throw Unsupported();
        public object ConvertToQualifierOrPrincipal(IExecutionContext ec, object argument) => throw Unsupported();
        public IdentityStatusResult ConvertToIdentityStatus(IExecutionContext ec, IPrincipalHandle principal) => throw Unsupported();
        public object ConvertToIdentityResultCollection(IExecutionContext ec, IEnumerable<IPrincipalHandle> keys) => throw Unsupported();
        public object ConvertToKeyResultCollection(IExecutionContext ec, IEnumerable<IPrincipalHandle> keys) => throw Unsupported();
        public string GetInformationURISuffix(Type information) => throw Unsupported();

        static NotSupportedException Unsupported() => new NotSupportedException("E5252-03: identity conversion was not supported.");
    }
}
