using QUASADEX.Commands;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Acquisition;
using QUASADEX.Commands.Infrastructure;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Factory;
using QUASADEX.Security;
using Common;
using System;
using System.Security.Principal;
using System.Xml.Schema;
using System.Xml.Serialization;


namespace QUASADEX.Identity.Operations
{
    /// <summary>
    /// Provide support for the acquisition of a domain.
    /// </summary>
    class DomainAcquireOperation : QUASADEX.Operations.StandardOperation
    {
        /// <summary>
        /// The manager.
        /// </summary>
        private IDomainManager _manager;

        /// <summary>
        /// The remote locator.
        /// </summary>
        private ServiceLocator _remotelocator;

        /// <summary>
        /// The domain argument.
        /// </summary>
        private Object _domainargument;

        /// <summary>
        /// The domain specifier.
        /// </summary>
        private DomainSpecifier _domainspecifier;

        /// <summary>
        /// The resolution strategy.
        /// </summary>
        private IDomainResolutionStrategy _strategy;


        /// <summary>
        /// Gets the remote locator.
        /// </summary>
        /// 
        /// <value>
        /// The locator.
        /// </value>
        protected ServiceLocator RemoteLocator => _remotelocator;


        /// <summary>
        /// Gets the manager.
        /// </summary>
        /// 
        /// <value>
        /// The manager.
        /// </value>
        protected IDomainManager Manager => _manager;


        /// <summary>
        /// Gets the specifier.
        /// </summary>
        /// 
        /// <value>
        /// The specifier.
        /// </value>
        protected DomainSpecifier Specifier => ValidateDomainSpecifier();


        /// <summary>
        /// Gets the strategy.
        /// </summary>
        /// 
        /// <value>
        /// The strategy.
        /// </value>
        protected IDomainResolutionStrategy Strategy => ValidateStrategy();


        /// <summary>
        /// Initializes a new instance of the object.
        /// </summary>
        /// 
        /// <param name="ec">
        /// The execution context.
        /// </param>
        /// 
        /// <param name="journal">
        /// The journal.
        /// </param>
        public DomainAcquireOperation(IExecutionContext ec, QUASADEX.Operations.OperationJournalWriter journal = null)
            : base(ec, journal)
        {
        }


        /// <summary>
        /// Configure the operation with a domain manager.
        /// </summary>
        /// 
        /// <param name="manager">
        /// The manager.
        /// </param>
        /// 
        /// <returns>
        /// This object.
        /// </returns>
        public DomainAcquireOperation WithManager(IDomainManager manager)
        {
            this._manager = manager;
            return this;
        }


        /// <summary>
        /// Configure the operation with a domain argument.
        /// </summary>
        /// 
        /// <param name="argument">
        /// The domain argument.
        /// </param>
        /// 
        /// <returns>
        /// This object.
        /// </returns>
        public DomainAcquireOperation WithDomain(Object argument)
        {
            this._domainargument = argument;
            return this;
        }


        /// <summary>
        /// Execute the operation.
        /// </summary>
        /// 
        /// <returns>
        /// The response.
        /// </returns>
        public IDomainHandle Execute()
        {
            // Each branch either assigns response or throws, so it is always assigned by the
            // return.
            IDomainHandle response;

            try
            {
                // The specifier and strategy are resolved first, so conversion or lookup errors
                // are wrapped below before any policy check.
                ValidateDomainSpecifier();
                ValidateStrategy();

                // ensure that acquisition is allowed by this strategy.
                if (!Strategy.AllowAcquireUnknownDomains)
                {
                    throw new DomainAcquisitionException("E2177-20: domain acquisition is not allowed.");
                }

                // perform a local acquisition if the strategy allows.
                else if (Strategy.AllowAcquireDomainsAtThisPlace)
                {
                    response = AcquireDomainAtThisPlace();
                }

                // perform a remote acquisition if strategy allows.
                else if (TryGetDomainAcquisitionService())
                {
                    response = AcquireDomainAtService();
                }

                else
                {
                    throw new DomainAcquireException($"E2179-01: domain {Specifier.Name.Quote()} cannot be acquired in this context.");
                }
            }
            catch (Exception e) when (!(e is IGeneralException))
            {
                throw new DomainAcquireException("E2179-02: domain acquire operation failed.", e);
            }

            return response;

        } //Execute()


        /// <summary>
        /// Acquire a domain at a service.
        /// </summary>
        /// 
        /// <returns>
        /// The domain.
        /// </returns>
        private IDomainHandle AcquireDomainAtService()
        {
            return new DomainRemoteAcquisition(EC, Journal).WithDomain(Specifier).WithLocation(this._remotelocator).Execute();
        }


        /// <summary>
        /// Determine if we should divert to the domain acquisition service.
        /// </summary>
        /// 
        /// <returns>
        /// <c>true</c> if we should, <c>false</c> otherwise.
        /// </returns>
        /// 
        /// <exception cref="DomainAcquireException">
        /// Domain acquisition service not available.
        /// </exception>
        private Boolean TryGetDomainAcquisitionService()
        {
            var qry = new DomainServiceSpecifier()
            {
                Domain = Specifier,
                Specifier = new QuasadexDomainAcquisitionServiceSpecifier(),
            };

            // A strategy without a domain service ends the call here, not at the later fallback
            // branch.
            if (!this.Strategy.QueryDomainService(qry, out var locator))
            {
                throw new DomainAcquireException($"E2177-21: domain acquisition service not available.");
            }

            ValidateServiceLocator(locator);

            return true;
        }


        /// <summary>
        /// Validate the remote locator.
        /// </summary>
        /// 
        /// <param name="locator">
        /// The locator to validate.
        /// </param>
        /// 
        /// <returns>
        /// The validated instance.
        /// </returns>
        /// 
        /// <exception cref="DomainAcquireException">
        /// Service locator is not available.
        /// </exception>
        private ServiceLocator ValidateServiceLocator(ServiceLocator locator)
        {
            // The locator is cached on the operation so AcquireDomainAtService can use it after
            // this check.
            return this._remotelocator = locator ?? throw new DomainAcquireException("E2177-22: domain acquisition service location required.");
        }


        /// <summary>
        /// Acquire a domain at this place.
        /// </summary>
        /// 
        /// <returns>
        /// The acquired domain.
        /// </returns>
        /// 
        /// <exception cref="NotSupportedException">
        /// Invalid call path, should divert earlier.
        /// </exception>
        private IDomainHandle AcquireDomainAtThisPlace()
        {
            throw new NotSupportedException("E2179-02: invalid call path, should divert earlier.");

        } // AcquireDomainAtThisPlace()


        /// <summary>
        /// Validate the resolution strategy.
        /// </summary>
        /// 
        /// <returns>
        /// The validated instance.
        /// </returns>
        private IDomainResolutionStrategy ValidateStrategy() => _strategy ?? ( _strategy = Manager.GetResolutionStrategy(EC));


        /// <summary>
        /// Validate the domain specifier.
        /// </summary>
        /// 
        /// <returns>
        /// The specifier.
        /// </returns>
        private DomainSpecifier ValidateDomainSpecifier() => _domainspecifier ?? (_domainspecifier = DomainConverter.ConvertToDomainSpecifier(EC, _domainargument));

    } //class
} //ns
