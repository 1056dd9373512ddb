/*
 * Provides the blocking public entry points of the domain manager: each queues an event, waits for
 * it and returns its Result. Load combines a lookup with manifest loading.
 */
using QUASADEX.Interfaces;

using Common;

namespace QUASADEX.Identity.Domain.Implementation.Manager
{
    internal abstract class DomainManager0Z : DomainManager04Configuration
    {
        protected DomainManager0Z(IExecutionTarget et) : base(et)
        {
        }

        /// <summary>
        /// Queues a GetEntryEvent and blocks until it completes. ProcessGetEntry stores the entry
        /// in Result, and when wait is true and the entry is not ready, it completes the event only
        /// from the entry's WaitReady callback.
        /// </summary>
        public override IDomainHandle Lookup(IExecutionContext ec, Commands.Identity.DomainSpecifier domspec, bool createif = true, bool wait = true)
        {
            ValidateEventProcessing(false);

            var e = QueueEvent(new GetEntryEvent(domspec, createif, wait)).
                WaitAndValidate();

            return e.Result;
        }

        public override IDomainHandle Load(IExecutionContext ec, Interfaces.Identity.DomainLoadParameters parameters)
        {
            // Calls Lookup with createif true and wait false, so the handle is created if needed
            // and returned without waiting. Readiness is awaited only after the trust list, then
            // the domain manifest, are set and Invalidate runs.
            var dh = Lookup(ec, parameters.Name, true, false);

            Trace("loading trust-list ...");
            dh.SetManifest(Interfaces.Identity.ManifestKind.TrustList, parameters.TrustList);

            Trace("loading manifest ...");
            dh.SetManifest(Interfaces.Identity.ManifestKind.DomainManifest, parameters.Manifest);

            Trace("invalidate ...");
            dh.Invalidate();

            dh.WaitReady(completion: null);

            return dh;
        }


        public override IDomainResolutionStrategy GetResolutionStrategy(IExecutionContext ec)
        {
            ValidateEventProcessing(false);

            var e = QueueEvent(new StrategyEvent(ec, null)).
                WaitAndValidate();

            return e.Result;
        }

        /// <summary>
        /// Queues the same StrategyEvent as GetResolutionStrategy but with the given strategy; the
        /// getter passes null instead.
        /// </summary>
        public override IDomainResolutionStrategy SetResolutionStrategy(IExecutionContext ec, IDomainResolutionStrategy strategy)
        {
            ValidateEventProcessing(false);

            var e = QueueEvent(new StrategyEvent(ec, strategy)).
                WaitAndValidate();

            return e.Result;
        }
    }
}
