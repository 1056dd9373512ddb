/*
 * Keeps the manager's one domain resolution strategy. The first StrategyEvent installs the
 * strategy it carries, or a default built from the default domain; later events just return it.
 * Setting a different strategy later fails. Errors go back to the waiting caller through the
 * event's completion instead of escaping the handler.
 */
#region Imports

using System;
using Common;
using QUASADEX.Commands;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;

using QUASADEX.Identity.Strategies;

#endregion Imports

namespace QUASADEX.Identity.Domain.Implementation.Manager
	{
	internal abstract class	DomainManager02Strategy : DomainManager01State
		{
		private				IDomainResolutionStrategy			_strategy;
		#region Constructor
		protected			DomainManager02Strategy(IExecutionTarget et)
			: base(et)
			{
			}
		#endregion Constructor

		#region Strategy handling methods
		protected sealed override void ProcessStrategy(StrategyEvent e)
			{
			var ex = (Exception)null;
			try
				{
				if (null == _strategy)
					{
					// ValidateStrategy turns a null here into an ArgumentException.
					_strategy = ValidateStrategy(e.NewStrategy ?? GetDefaultStrategy());
					}
				else if ((null != e.NewStrategy) && (_strategy != e.NewStrategy))
					{
					// Passing the same instance again is accepted; only a different non-null
					// strategy is refused.
					throw new InvalidOperationException("E2178-03: domain strategy was already set.");
					}
				e.Result = _strategy;
				}
			catch (Exception x)
				{
				ex = x;
				}
			// Called on success and on failure alike, so a waiting caller is always released; ex
			// is null when all went well.
			e.Complete(ex);
			}
		private IDomainResolutionStrategy ValidateStrategy(IDomainResolutionStrategy strategy)
			{
			if (null == strategy)
				{
	            throw new ArgumentException("E2177-17: resolution strategy required.");
				}
			return strategy;
			}
		private IDomainResolutionStrategy GetDefaultStrategy()
			{
			// Only valid from inside the StrategyEvent handler; called from elsewhere it throws.
			ValidateEventProcessing(true); // cant block on this method..
			var strategy						= (IDomainResolutionStrategy)null;
			var regarddomain					= (DomainSpecifier)null;
			// With a default domain, the strategy uses that domain's acquisition service locator;
			// without one, an EmptyDomainResolutionStrategy is used.
			if (null != (regarddomain = Target.GetDefaultDomainSpecifier(true)))
				{
				// createif is false, so the default domain must already have an entry.
				var entry					= GetDomainEntry(regarddomain, false);
				if (null == entry)
					{
					throw new InvalidOperationException("E2495-04: domain strategy, acquisition service unavailable.");	
					}

				var domsvr = ((IDomainHandle)entry).GetServiceLocator(new QuasadexDomainAcquisitionServiceSpecifier());
				strategy =	new DefaultDomainResolutionStrategy(domsvr);
				}
			else
				{
				strategy = new EmptyDomainResolutionStrategy();
				}
			return strategy;
			}
		#endregion Domain-agnostic strategy handling methods
		}
	}
