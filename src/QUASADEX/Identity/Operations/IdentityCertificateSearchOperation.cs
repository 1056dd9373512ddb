/*
 * Searches a catalog for identity certificates that match a qualifier and returns the principals
 * whose trust carries a self-signed signer statement. The constructor restricts accepted content
 * to ECI certificates and caps results at one. Search creates a fresh _found set, runs the
 * inherited SearchLoop and returns that set. ItemQualify converts and checks candidate items and
 * adds accepted principals to _found, and AreEnoughItemsFound compares the set's size with the
 * limit. The search is journaled, and failures are logged and rethrown as
 * IdentityResolutionException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUASADEX.Catalog.Operations;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.ContentTypes.Security;
using QUASADEX.Diagnostics;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.StereoTypes.Trust;
using QUASADEX.Trust.Statements;
using Common;

namespace QUASADEX.Identity.Operations
{
    /// <summary>
    /// A <see cref="IdentityCertificateSearchOperation"/> class instance
    /// </summary>
    public class IdentityCertificateSearchOperation : CatalogSearchOperation
    {
        #region initialization

        public IdentityCertificateSearchOperation(IExecutionContext ec, OperationJournalWriter writer) : base(ec, writer)
        {
            SetAcceptContentType(new ECICertificateContentType());
            // With a limit of one, AreEnoughItemsFound reports true as soon as a single principal
            // has been accepted.
            SetResultCountLimit(1);
        }

        #endregion

        #region properties

        /// <summary>
        /// The class trace flag also turns on verbose output, even when the base setting is off.
        /// </summary>
        protected override bool ShowVerbose => base.ShowVerbose || ClassTrace.IsTraceEnabled(typeof(IdentityCertificateSearchTraceFlag));

        #endregion

        #region methods

        /// <summary>
        /// Hides the base method only to return this type, so calls can be chained on the derived
        /// operation.
        /// </summary>
        public new IdentityCertificateSearchOperation WithSource(Object argument)
        {
            base.SetSource(argument);
            return this;
        }

        public new IdentityCertificateSearchOperation WithActor(Object argument)
        {
            base.SetActor(argument);
            return this;
        }

        public ICubeStorage GetStorageCatalog()
        {
            return this.Catalog;
        }

        public IEnumerable<IPrincipalHandle> Search(IQualifier qualifier)
        {
            IEnumerable<IPrincipalHandle> result;

            // log flags
            var verbose = this.ShowVerbose;

            // message
            var l = Log.Create()
                .WithHeader($"M2708-05: identity certificate search ...");

            // open journal            
            CreateJournal();

            // A new set for each call keeps principals from an earlier search out of this result.
            _found = new HashSet<IPrincipalHandle>();

            try
            {
                // Journal
                Journal.Write("Qualifier", qualifier);
                Journal.Write("ContentTypes", AcceptContentTypes.Select(t => t.Name.SQLIDQuote()).ToSeparatorList());


                // determine if [Catalog] is unavailable
                if (IsCatalogAvailable)
                {
                    // verbose log
                    if (this.ShowVerbose)
                    {
                        Log.Debug($"M2708-01: identity certificate {qualifier.ToDisplayName().Quote()} search catalog {this.Catalog.URI.Quote()} ...");
                    }

                    // execute search loop
                    SearchLoop(qualifier);

                    // log search message
                    l.WithHeader("M2708-05: identity certificate search yielded {0} result(s).", _found.Count)
                        .WithSeverity(_found.Any() ? LogSeverity.Information : LogSeverity.Warning);
                }
                else
                {
                    // An unavailable catalog is not treated as an error: it is journaled and an
                    // empty set is returned.
                    Journal.WriteEmptyElement("CatalogUnavailable");
                }

                // The returned reference stays valid after the finally block clears the field,
                // because only the field is reset, not the set.
                result = _found;
            }
            catch (Exception e)
            {
                // Failures force the verbose flag, so EndJournal receives it together with the
                // error log.
                verbose = true;

                // log
                l.WithHeader(
                        "E2156-36: certificate search source [{0}] failed: {1}",
                        Source, e.Message
                    )
                    .WithExceptionData(e)
                    .WithSeverity(LogSeverity.Error);

                // throw new exception with complete context
                throw new IdentityResolutionException($"E2156-36: identity certificate search {qualifier.ToDisplayName().Quote()} on [{this.Source}] failed.", e);
            }
            finally
            {
                // close journal
                EndJournal(l, verbose);

                // reset found
                _found = null;
            }

            return result;
        }

        protected override bool ItemQualify(CatalogResultItem item)
        {
            // Handle Principal ...
            bool result;


            // Conversion or trust errors are logged as warnings and journaled, then rethrown
            // unchanged rather than skipped.
            try
            {
                // get as technology stream
                var specifier = new QUASADEX.Commands.Content.Specifiers.BinaryContentSpecifier(item.Content, item.ContentType);

                // SSI
                if(specifier.ContentType is IGRA3CertificatePublicationContentType)
                {
                    // Items published with the IGRA3 certificate publication type are relabelled
                    // as ECI certificates so that the same conversion can read them.
                    specifier.ContentType = new ECICertificateContentType();
                }


                // convert SSI to identity publication handle
                var principalHandle = SecurityConverter.ConvertToPrincipalHandle(EC, specifier);

                // Trust is qualified between the converted principal and the catalog item with an
                // IsSignerOf statement. Only a result that contains a SelfSignedSignerStatement is
                // accepted.
                var trust = EC.QualifyTrust(principalHandle, item, new IsSignerOf());

                // check 
                if (trust.Contains<SelfSignedSignerStatement>(t => true))
                {
                    // final result

                    // enhance
                    principalHandle.SetTrust(trust);

                    // The trust is attached before the principal is added. Add returns false for a
                    // principal already in the set, so a duplicate does not count as a new match.
                    result = _found.Add(principalHandle);
                }
                else
                {
                    // final result
                    result = false;
                }
            }
            catch (Exception e)
            {
                // log
                Log.CreateWarning().WithHeader($"W3085-10: identity certificate lookup error [{e.GetType().Name}]:")
                    .WithData(e).Submit();

                // journal
                Journal.WriteError(e);

                // re-throw
                throw;
            }

            return result;
        }

        protected override bool AreEnoughItemsFound()
        {
            // Example: a limit of 1 and one accepted principal gives 1 >= 1, which is true.
            return _found.Count >= this.ResultCountLimit;
        }

        #endregion



        #region Fields

        // found principals
        private HashSet<IPrincipalHandle>    _found;

        #endregion
    }
}
