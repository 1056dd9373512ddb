#define CONTRACTS
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics.Contracts;

using QUASADEX.Interfaces;
using QUASADEX.Converter;

namespace QUASADEX.Identity.Domain.Implementation.Manager
{
    /// <summary>
    /// Keeps one domain handle per canonical domain key and answers the entry and status events;
    /// the dictionary is touched only from event processing, which is how it goes without a lock.
    /// </summary>
    internal abstract class DomainManager03Entries : DomainManager02Strategy
    {
        private readonly Dictionary<string, IDomainHandleInitialization> _domains;

        /// <summary>
        /// Domain manager entry management for querying and retrieving existing domain entries.
        /// </summary>
        /// <param name="et">Execution target</param>
        protected DomainManager03Entries(IExecutionTarget et) : base(et)
        {
            // Handlers are registered in the constructor so no event of these kinds can arrive
            // before the dictionary exists.
            _domains = new();
            AddHandler<GetEntryEvent>(ProcessGetEntry);
            AddHandler<GetDomainStatusEvent>(ProcessGetDomainStatus);
        }

        /// <summary>
        /// Completes the event exactly once: either here at the end, or later through the WaitReady
        /// callback when the handle is not yet ready and the caller may wait.
        /// </summary>
        private void ProcessGetEntry(GetEntryEvent e)
        {
            Exception error = null;
            IDomainHandleInitialization result;
            var waiting = false;

            try
            {
                // Result is set before initialization, so a caller sees the handle even when
                // Initialize throws and the event completes with that error.
                e.Result = result = GetDomainEntry(e.Specifier, e.CreateIf);

                if (result != null)
                {
                    result.Initialize();

                    if (!result.IsReady)
                    {
                        if (e.CanWait)
                        {
                            // The completion carries no error, so a waiting caller learns of a
                            // failed handle only through the handle itself.
                            result.WaitReady(completion: () => e.Complete(null));
                            // Marks that completion now belongs to the callback; completing again
                            // below would signal the event twice.
                            waiting = true;
                        }
                        else
                        {
                            // It is not clear what the semantics need to be here. If one needs to wait, then
                            // the domain should either be loaded with all required information or it needs to
                            // be locked, such that no modification can happen with the context of the event.
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            // Also reached with a null result when the domain is unknown and creation was not
            // requested; the event then completes successfully with no handle.
            if (!waiting)
                e.Complete(error);
        }

        /// <summary>
        /// Returns a snapshot array, so later additions to the dictionary do not change what the
        /// caller holds.
        /// </summary>
        private void ProcessGetDomainStatus(GetDomainStatusEvent e)
        {
            e.Results = _domains.Values.ToArray();
            e.Complete(null);
        }
        
        /// <summary>
        /// Entry lookup for known domains.
        /// </summary>
        /// <param name="domspec">Name to use for lookup</param>
        /// <param name="createif">If true, a new handle object will be created, if a handle doesn't already exist.</param>
        /// <returns>Domain entry, if found.</returns>
        protected sealed override IDomainHandleInitialization GetDomainEntry(Commands.Identity.DomainSpecifier domspec, bool createif)
        {
            // Passing true requires the caller to be on the event-processing path, which guards
            // the unsynchronized dictionary.
            ValidateEventProcessing(true);

            IDomainHandleInitialization result;

            var qlist = CommonConverters.QualifierConverter.TranslateToQualifier(null, domspec);
            // Only the first string of the converted qualifier is used as the key, so specifiers
            // that map to the same first string share one handle.
            var key = CommonConverters.QualifierConverter.ConvertToString(qlist).First();

            if (/* if not pre-existing,  */!_domains.TryGetValue(key, out result))
            {
                /* ... create new instance */

                if (createif)
                {
                    result = DomainHandleFactory.Create(this, domspec);
                    // Add rather than indexer: the lookup just failed on this key, so the add
                    // cannot collide while access stays on the event path.
                    _domains.Add(key, result);
                }
            }

            // Null when the key is unknown and createif is false.
            return result;
        }
    }
}
