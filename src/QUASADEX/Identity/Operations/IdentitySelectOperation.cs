/*
 * Turns an identity-select argument into a collection of identity locators under the execution
 * context's domain resolution strategy. Execute converts the argument to selectors, lets the
 * platform supply locator overrides when the strategy permits, and otherwise derives locators from
 * each selector. If the list is still empty and the strategy allows acquiring unknown domains, it
 * acquires the domain of the first hosted selector and derives locators again. An empty final list
 * is an error, and WithArgument must be called before Execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common;

using QUASADEX.Language.Syntax;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Platform;
using QUASADEX.Exceptions;
using QUASADEX.Interfaces;
using QUASADEX.Extensions;
using QUASADEX.Operations;
using QUASADEX.Commands.Identifiers;

namespace QUASADEX.Identity.Operations
{
    internal class IdentitySelectOperation : StandardOperation
    {
        /// <summary>
        /// Each read goes through ValidateStrategy, which caches the strategy after the first call.
        /// </summary>
        protected IDomainResolutionStrategy Strategy => ValidateStrategy();
        protected IEnumerable<IdentityLocator> Locators => _locators; 

        private readonly List<IdentityLocator> _locators;

        private IDomainResolutionStrategy _strategy;

        private IdentitySelector[] _selectors;
        private object _argument;

        public IdentitySelectOperation(IExecutionContext ec) : base(ec, null)
        {
            _locators = new List<IdentityLocator>();
        }

        public IdentitySelectOperation WithArgument( Object argument )
        {
            _argument = argument;
            return this;
        }

        public IdentityLocatorCollection Execute()
        {

            var result = default(IdentityLocatorCollection);

            var hasVerbose = ShowVerbose;
            
            var schema = Log.CreateDebug().WithHeader("M2177-15: identity select ...");

            CreateJournal(null);

            try
            {

                // Both are cached on first validation, so later steps reuse the same selectors and
                // strategy.
                ValidateSelectors();
                ValidateStrategy();

                if ( Strategy.AllowPlatformIdentityLocatorOverrides )
                {
                    RequestPlatformSelectorOverrides();
                }

                // Default locators are derived only when no platform override added any; a
                // non-empty list means an override was used, which is reported as a warning.
                if (!Locators.Any())
                {
                    RequestDefaultLocators();
                }
                else
                {
                    Warning("E2157-34: identity select platform override was used.");
                }

                // Acquisition runs only when the list is still empty and the strategy allows it.
                // Example: zero locators with acquisition allowed leads to AcquireDomain, then one
                // more RequestDefaultLocators.
                if (!Locators.Any() && _strategy.AllowAcquireUnknownDomains )
                {
                    AcquireDomain();
                    RequestDefaultLocators();
                }
                else
                {
                    Journal.WriteEmptyElement("DomainAcquisitionNotAttempted");
                }

                if (! Locators.Any() )
                {
                    throw new IdentitySelectException("E2177-22: identity selection failed.");
                }

                result = BuildResult();

                schema = schema.WithHeader("M2177-15: identity select successful.");

            }
            catch ( Exception ex )
            {

                // General exceptions are rethrown as they are; any other exception is wrapped in
                // IdentitySelectException.
                if ( ex is IGeneralException )
                {
                    throw ex;
                }

                throw new IdentitySelectException("E2177-16: identity select failed.", ex);

            }
            finally
            {
                EndJournal(schema, hasVerbose);
            }


            return result;

        }

        private void ValidateSelectors()
        {

            if ( _selectors == null )
            {
                // A null argument throws E2157-33; selectors are converted once and kept as an
                // array.
                _selectors = IdentityConverter.ConvertToSelectorList(EC, _argument ?? throw new ArgumentException("E2157-33: identity-select was not given an argument.")).ToArray();
                Journal.Write("Selectors", _selectors);
            }

        }

        private IDomainResolutionStrategy ValidateStrategy()
        {

            if ( _strategy == null )
            {
                // A missing strategy ends the operation with E2126-14.
                _strategy = EC.GetDomainResolutionStrategy() ?? throw new Exception("E2126-14: domain resolution strategy unavailable.");
                Journal.Write("Strategy", _strategy);
            }

            return _strategy;

        }

        private void RequestPlatformSelectorOverrides()
        {

            var command = new PlatformIdentityLocatorSelectCommand();
            command.Selectors = _selectors;

            try
            {

                // Any platform failure is logged as a warning and ignored, leaving the locator
                // list unchanged.
                _locators.AddRange(EC.Target.ExecuteExtract<IdentityLocator[]>(command));

            }
            catch ( Exception ex1 )
            {
                Log.CreateWarning().WithHeader("platform identity selector translation failed, ignored:\n{0}", ex1.ToSummaryString()).Submit();
            }

        }

        private void RequestDefaultLocators()
        {

            foreach (var selector in _selectors)
            {
                _locators.AddRange(IdentityConverter.ConvertSelectorToLocator(EC, selector));
            }

        }

        private void AcquireDomain()
        {

            // Uses the first hosted selector's domain; without a hosted selector, acquisition
            // throws E2177-19.
            var hostedIdentitySelector = _selectors.OfType<HostedIdentitySelector>().FirstOrDefault() ?? throw new InvalidOperationException("E2177-19: identity selector required.");

            var acquireCommand = new QUASADEX.Commands.Identity.DomainAcquireCommand();

            var specifier = hostedIdentitySelector.Domain.Domain;

            acquireCommand.Domain = specifier;
            
            // The returned domain handle is not read here; Execute asks for default locators again
            // right after this call.
            EC.Target.ExecuteExtract<IDomainHandle>(acquireCommand,out var domain);

        }

        private IdentityLocatorCollection BuildResult()
        {

            // Copies the gathered locators into a new collection, which is journaled and returned.
            var result = new IdentityLocatorCollection();
            result.Locators.AddRange(_locators);

            Journal.Write("Result", result);

            return result;

        }



    }
}
