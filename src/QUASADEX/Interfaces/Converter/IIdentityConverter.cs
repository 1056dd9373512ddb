using System;
using System.Collections.Generic;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Results;

namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts identities from and to the forms the commands use.
    /// </summary>
    public interface IIdentityConverter
    {
        IIdentityReference ConvertToIdentityReference(object argument);

        IdentitySelector ConvertToSelector(object argument);

        string NormalizeQualifiedName(string name);

        IEnumerable<IdentitySelector> ConvertToSelectorList(IExecutionContext ec, object argument);

        string ConvertToCanonicalName(IdentitySelector selector);

        IEnumerable<IdentityLocator> ConvertSelectorToLocator(IExecutionContext ec, IdentitySelector selector);

        IEnumerable<IdentityLocator> ConvertToIdentityLocatorCollection(IExecutionContext ec, object argument);

        IPrincipalHandle ConvertIdentityLocatorToPrincipalHandle(IExecutionContext ec, IdentityLocator locator, IKeyStoreHandle store, bool forceCreate = false);

        object SelectServiceLocator(IExecutionContext ec, IdentityLocatorCollection locators, Type service);

        /// <summary>
        /// Gives a principal handle when the argument names one, else a qualifier.
        /// </summary>
        object ConvertToQualifierOrPrincipal(IExecutionContext ec, object argument);

        IdentityStatusResult ConvertToIdentityStatus(IExecutionContext ec, IPrincipalHandle principal);

        object ConvertToIdentityResultCollection(IExecutionContext ec, IEnumerable<IPrincipalHandle> keys);

        object ConvertToKeyResultCollection(IExecutionContext ec, IEnumerable<IPrincipalHandle> keys);

        string GetInformationURISuffix(Type information);
    }
}
