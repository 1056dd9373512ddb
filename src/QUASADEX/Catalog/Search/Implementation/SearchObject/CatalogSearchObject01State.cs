/*
 * Adds an event-driven state machine to the search object. The constructor registers one handler
 * per event type, QueueEvent hands events to the machine, and each state change is passed back
 * through OnStateChanged so derived layers can react. The machine starts in Initial, and a
 * SearchFailedEvent moves it to Failed holding the error. ValidateEventProcessing lets code check
 * whether it is running inside event processing. The derived layers use it to keep blocking waits
 * outside that path and result changes inside it.
 */
using System;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using Common;

namespace QUASADEX.Catalog.Search.Implementation.SearchObject
{
	internal abstract class CatalogSearchObject01State : CatalogSearchObject00Abstract
	{
		private readonly Machine _machine;

		private void ProcessSearchFailed(SearchFailedEvent e)
		{
			SetState(new Failed(e.Error));
		}
		
		protected void SetState(SearchObjectState snew) => _machine.SetState(snew);
		
		/// <summary>
		/// Returns the same event, so a caller can wait on a waitable event right after queuing it.
		/// </summary>
		protected E QueueEvent<E>(E e)
		{
			_machine.QueueEvent(e);
			
			return e;
		}
		
		protected virtual void OnStateChanged(SearchObjectState sold, SearchObjectState snew)
		{}
		
		protected SearchObjectState State => _machine.State;
		
		protected void ValidateEventProcessing(bool inside)
		{
			// Throws E2642-02 when the expectation is not met. For example,
			// ValidateEventProcessing(false) called from inside a handler throws.
			if (_machine.IsProcessing != inside) 
				throw new InvalidOperationException("E2642-02: [" + this + "] must" + (inside ? "" : " not") + " be in event-processing.");
		}
		
		protected CatalogSearchObject01State()
		{
			_machine = new Machine(this);
			_machine.AddHandler<RequeryEvent>(ProcessRequery);
			_machine.AddHandler<SearchCompletedEvent>(ProcessCompleted);
			_machine.AddHandler<GetResultsEvent>(ProcessGetResults);
			_machine.AddHandler<GetResultItemsEvent>(ProcessGetResultItems);
			_machine.AddHandler<SearchFailedEvent>(ProcessSearchFailed);
		}
		
		private class Machine : EventStateMachine<object, SearchObjectState>
		{
			private readonly CatalogSearchObject01State _parent;
			
			public Machine(CatalogSearchObject01State parent) : base(new Initial())
			{
				_parent = parent;
			}
			
			protected override void OnAfterEventProcess(object e)
			{
				base.OnAfterEventProcess(e);
				
				if (_parent.ShowEvents) 
					Log.Debug("[{0,-30}] state [{1,-40}] ----- [{2}]", _parent, State, e);
			}
			
			protected override void OnAfterStateChange(SearchObjectState sold, SearchObjectState snew)
			{
				base.OnAfterStateChange(sold, snew);
				
				if (_parent.ShowEvents) 
					Log.Debug("[{0,-30}] state [{1,-40}] ====> [{2}]", _parent, sold, snew);
				
				// Derived layers react to transitions here. For example, entering Searching starts
				// the query task.
				_parent.OnStateChanged(sold, snew);
			}
		}
	}
}
