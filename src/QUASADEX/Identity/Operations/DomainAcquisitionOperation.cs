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
    class DomainAcquisitionOperation : QUASADEX.Operations.StandardOperation
    {
        /// <summary>
        /// The acquisition request.
        /// </summary>
        private DomainAcquisitionRequest _request;

        /// <summary>
        /// The resolution strategy.
        /// </summary>
        private IDomainResolutionStrategy _strategy;

        /// <summary>
        /// The specifier.
        /// </summary>
        private DomainSpecifier _specifier;


        /// <summary>
        /// Gets the specifier.
        /// </summary>
        /// 
        /// <value>
        /// The specifier.
        /// </value>
        private DomainSpecifier Specifier => ValidateSpecifier();


        /// <summary>
        /// Gets the strategy.
        /// </summary>
        /// 
        /// <value>
        /// The strategy.
        /// </value>
        private IDomainResolutionStrategy Strategy => ValidateStrategy();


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
        public DomainAcquisitionOperation(IExecutionContext ec, QUASADEX.Operations.OperationJournalWriter journal = null)
            : base(ec, journal)
        {
        }


        /// <summary>
        /// Configure the operation with a request.
        /// </summary>
        /// 
        /// <param name="request">
        /// The request.
        /// </param>
        /// 
        /// <returns>
        /// This object.
        /// </returns>
        public DomainAcquisitionOperation WithRequest(DomainAcquisitionRequest request)
        {
            this._request = request;
            return this;
        }


        /// <summary>
        /// Execute the operation.
        /// </summary>
        /// 
        /// <returns>
        /// The response.
        /// </returns>
        public DomainAcquisitionResponse Execute()
        {
            var response = new DomainAcquisitionResponse();

            try
            {
                ValidateStrategy();
                ValidateSpecifier();

                // perform a local acquisition if the strategy allows.
                if (Strategy.AllowAcquireDomainsAtThisPlace)
                {
                    AcquireAtThisPlace();
                }

                // perform a remote acquisition if strategy allows.
                else if (Strategy.AllowAcquireUnknownDomains)
                {
                    AcquireDomainAtService();
                }

                else
                {
                    throw new InvalidOperationException($"E2127-04: domain acquisition is not supported here, due to [{Strategy}].");
                }

                // Set only when the acquisition returns without throwing; every failure path
                // throws rather than returning false.
                response.DomainExists = true;
            }
            catch (Exception e) when (!(e is IGeneralException))
            {
                throw new DomainAcquisitionException("E2127-05: domain acquisition request failed.", e);
            }

            return response;

        } //Execute()


        /// <summary>
        /// Validate the specifier.
        /// </summary>
        /// 
        /// <returns>
        /// The specifier.
        /// </returns>
        private DomainSpecifier ValidateSpecifier() => this._specifier ?? (this._specifier = DomainConverter.ConvertToDomainSpecifier(this.EC, this._request.Domain));


        /// <summary>
        /// Acquire the domain at this place.
        /// </summary>
        private void AcquireAtThisPlace()
        {
            var command = new InfrastructureDomainAcquireCommand() { Domain = _request.Domain };

            // The setup context is disposed once the command has run; its handle result is
            // discarded.
            using (var context = ObjectFactory.CreateInstance<IExecutionContextFactory>(this.Target).Create(null, ExecutionOptions.Setup, null))
            {
                this.Target.ExecuteExtract<IDomainHandle>(command, out _);
            }
        }


        /// <summary>
        /// Acquire a domain located at service.
        /// </summary>
        private void AcquireDomainAtService()
        {
            var qry = new DomainServiceSpecifier()
            {
                Domain = Specifier,
                Specifier = new QuasadexDomainAcquisitionServiceSpecifier(),
            };

            if (!Strategy.QueryDomainService(qry, out var locator))
            {
                // Unlike DomainAcquireOperation, a null locator returned with true is passed
                // straight on to the remote acquisition.
                throw new ArgumentException("E2178-05: domain acquisition service unavailable.");
            }

            var remote = new DomainRemoteAcquisition(this.EC, this.Journal).WithDomain(Specifier).WithLocation(locator);

            remote.Execute();

        } //AcquireDomainAtService()


        /// <summary>
        /// Validate the domain resolution strategy.
        /// </summary>
        /// 
        /// <returns>
        /// The validated instance.
        /// </returns>
        private IDomainResolutionStrategy ValidateStrategy() => this._strategy ?? (this._strategy = this.EC.GetDomainResolutionStrategy());

    } //class
} //ns
