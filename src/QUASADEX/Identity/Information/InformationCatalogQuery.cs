/*
 * Runs one catalog search for an information entry of a principal and folds the results into that
 * entry. The constructor checks its arguments and sets the subject as actor when it holds a
 * private key. The search operation and its result array are built lazily, so nothing is searched
 * until Execute first reads CatalogResults. ValidateOperation picks a storage locator through
 * GetInformationSearchCascade and adds a content type and qualifier for settings and service
 * credential kinds. Execute applies the results to the entry, notifies the optional callback on
 * change, stores any failure on the entry and then marks the query complete.
 */
using Common;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Commands.Security.Credentials;
using QUASADEX.Commands.Storage;
using QUASADEX.Converter;
using static QUASADEX.Converter.CommonConverters;
using QUASADEX.Extensions;
using QUASADEX.Identity.Abstract;
using QUASADEX.Identity.Operations;
using QUASADEX.StereoTypes.Information;
using QUASADEX.Trust;
using QUASADEX.Trust.Statements;
using System;
using System.Collections.Generic;
using System.Linq;
using QUASADEX.ContentTypes.Security;
using QUASADEX.Diagnostics;
using QUASADEX.Operations;
using QUASADEX.StereoTypes;
using Security;
using QUASADEX.Interfaces;

namespace QUASADEX.Identity.Information
{
    /// <summary>
    /// Represents an internal catalog search operation.
    /// </summary>
    internal class InformationCatalogQuery : StandardOperation
    {
        /// <summary>Initializes a new instance of the <see cref="InformationCatalogQuery"/> class.
        /// </summary>
        /// <param name="ec">.</param>
        /// <param name="subject">.</param>
        /// <param name="entry">entry.</param>
        /// <exception cref="ArgumentNullException">
        /// entry
        /// or
        /// subject
        /// </exception>
        public InformationCatalogQuery(IExecutionContext ec, IPrincipalHandle subject, InformationEntry entry) : base(ec)
        {
            Entry = entry ?? throw new ArgumentNullException();
            Subject = subject ?? throw new ArgumentNullException();

            // Each value is created once per instance. Because Lazy caches its value, a second
            // Execute reuses the first search's results instead of searching again, and a search
            // exception is cached and rethrown the same way.
            _operation = new Lazy<IdentityInformationSearchOperation>(ValidateOperation);
            _catalogresults = new Lazy<CatalogResultItem[]>(() => ValidateCatalogResults().ToArray());
            // This runs before any lazy value is built, so the Actor handed to the operation in
            // ValidateOperation already reflects it. A subject without a private key leaves Actor
            // unchanged here.
            if(Subject.HasPrivateKey) SetActor(Subject);
        }

        private IdentityInformationSearchOperation ValidateOperation()
        {
            var infotype = Entry.Key.Class;
            var op = new IdentityInformationSearchOperation(EC,Journal)
                    .WithCatalog(GetInformationSearchCascade())
                    .WithRequestedKind(infotype)
                    .WithSubject(Subject)
                    .WithActor(Actor);

            // The requested kind decides the extra filters. Settings kinds get a settings keyword
            // from the subject name. Service credential kinds get a credential keyword from the
            // subject name, service and instance. Any other kind is searched by kind alone.
            if (typeof(SettingsInformation).IsAssignableFrom(infotype))
            {
                op.SetAcceptContentType(new SettingsPublicationContentType());
                op.WithQualifier(qualifier: CommonConverters.QualifierFactory.CreateSettingsKeyword(Subject.Name, null));
            }
            else if (typeof(ServiceCredentialInformation).IsAssignableFrom(infotype))
            {
                op.SetAcceptContentType(new CredentialPublicationContentType());
                op.WithQualifier(CommonConverters.QualifierFactory.CreateCredentialKeyword(Subject.Name, Entry.Key.Service, Entry.Key.Instance));
            }
            return op;
        }


        /// <summary>
        /// Trusted names in the one domain compared below always use the identity storage locator.
        /// Other trusted names use it too, unless tracing is enabled for
        /// SecuritySearchUseDefaultCatalogControlFlag, which switches them to the default locator.
        /// Untrusted names always use the default locator.
        /// </summary>
        private object GetInformationSearchCascade()
        {
            object result;
            if (Subject.IsTrustedName)
            {
                var domainspecifier = DomainConverter.ConvertToDomainSpecifier(EC, Subject.Name);
                // Case-insensitive match on the domain specifier derived from the subject name.
                if (domainspecifier.Name.Equals("identity-home.example", StringComparison.InvariantCultureIgnoreCase))
                {
                    result = new IdentityInformationStorageLocator();
                }
                else
                {
                    if (ClassTrace.IsTraceEnabled(typeof(SecuritySearchUseDefaultCatalogControlFlag))) result = new DefaultStorageLocator();
                    else result = new IdentityInformationStorageLocator();
                }
            }
            else
            {
                result = new DefaultStorageLocator();
            }
            return result;
        }

        private IEnumerable<CatalogResultItem> ValidateCatalogResults()
        {
            return Operation.Execute();
        }

        /// <summary>
        /// Defines the query callback (interface) to use durign query execution.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <returns>InformationCatalogQuery.</returns>
        public InformationCatalogQuery WithCallback(IInformationManagerCallback callback)
        {
            Callback = callback;
            return this;
        }
        /// <summary>
        /// Executes this instance.
        /// </summary>
        /// <returns><c>true</c> if results overwrite existing entries (<c>false</c> otherwise).</returns>
        public bool Execute()
        {
            bool result = false;
            try
            {
                // result turns true once an applied item changes the entry's current record. Only
                // then is the callback notified, and only if WithCallback supplied one.
                foreach (var item in CatalogResults)
                {
                    result = result || Entry.ApplyCatalogResult(item);
                }
                if (result && Callback != null)
                {
                    Callback.NotifyInformationEntryChanged(Entry);
                }
            }
            catch (Exception ex)
            {
                Warning($"W3607-11: information query error [{ex.GetType().Name}]:", ex);
                Entry.SetError(ex);
            }
            // Reached on success and after a caught failure alike; it stamps the completion time
            // and raises the entry's completion event.
            Entry.CompleteQuery();

            return result;
        }
        public override bool UseDefaultIdentity => true;
        protected IInformationManagerCallback Callback { get; private set; }
        protected CatalogResultItem[] CatalogResults => _catalogresults.Value;
        protected InformationEntry Entry { get; }
        protected IdentityInformationSearchOperation Operation => _operation.Value;
        protected IPrincipalHandle Subject { get; }

        private readonly Lazy<IdentityInformationSearchOperation> _operation;
        private readonly Lazy<CatalogResultItem[]> _catalogresults;
    }
}
