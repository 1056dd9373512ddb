/*
 * Tracks callers waiting for the domain to become ready and completes them once the domain reaches
 * a state in which waiting ends. A wait-ready event is completed at once if the current state
 * already decides its outcome. Otherwise it joins a set, and a timeout is armed for it that queues
 * a timeout event. Entering Failed, or entering ready handling, completes every set member the
 * state can now decide. A timeout completes the waiter with a TimeoutException unless the state
 * has decided it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using QUASADEX.Exceptions;
using QUASADEX.Identity.Domain.Implementation.HandleObject;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Identity;

namespace QUASADEX.Identity.Domain.Implementation.HandleObject
{
	internal abstract class DomainHandle050Waiters : DomainHandle040Search
	{
		/// <summary>
		/// Set semantics make adding the same event twice a no-op, so only one timeout is armed per
		/// event.
		/// </summary>
		private readonly HashSet<WaitReadyEvent> _readywaiters;
		protected DomainHandle050Waiters(IExecutionTarget et) : base(et)
		{
			_readywaiters = new HashSet<WaitReadyEvent>();
		}
		protected override void OnStateChanged(DomainState sold, DomainState snew)
		{
			base.OnStateChanged(sold, snew);
			// Only Failed releases waiters here; the ready path releases them in OnEnterReady.
			if (snew is Failed)
			{
				this.CompleteReadyWaiters();
			}
		}
		protected override void ProcessWaitReady(WaitReadyEvent e)
		{
			if (!CompleteInTerminalState(e))
			{
				AddReadyWaiter(e);
			}
		}
		protected override void ProcessWaitTimeout(WaitTimeoutEvent e)
		{
			// e.Previous is the original wait event; checking the state first means a waiter the
			// state can already decide gets that outcome rather than a timeout.
			if (!this.CompleteInTerminalState(e.Previous))
			{
				RemoveReadyWaiter(e.Previous);
				WaitReadyEvent deferred = e.Previous;
				deferred.Complete(new TimeoutException("E2143-51: [" + this + "] timeout waiting for the domain."));
			}
		}
		protected void AddReadyWaiter(WaitReadyEvent e)
		{
			if (_readywaiters.Add(e))
			{
				Scheduler.SetTimeout(e, e.Timeout, () => this.QueueEvent(new WaitTimeoutEvent(e)));
			}
		}
		protected void RemoveReadyWaiter(WaitReadyEvent e)
		{
			_readywaiters.Remove(e);
			Scheduler.CancelTimeout(e);
		}
		/// <summary>
		/// Returns true when the state decides the outcome. Ready, StorageConnecting and
		/// StorageClosed complete without error, Failed completes with its error, and IdleState
		/// completes with ObjectDisposedException. Any other state returns false and leaves the
		/// event pending. On true the event's timeout is cancelled, but the event is not removed
		/// from the set here.
		/// </summary>
		protected bool CompleteInTerminalState(WaitReadyEvent e)
		{
			bool success = true;
			if (State is Ready || State is StorageConnecting || State is StorageClosed)
			{
				e.Complete();
			}
			else
			{
				if (State is Failed failedState)
				{
					e.Complete(failedState.Error);
				}
				else
				{
					if (State is IdleState)
					{
						e.Complete(new ObjectDisposedException("E2489-12: domain [" + this + "] is terminated in state [" + State + "].", innerException: null));
					}
					else
					{
						success = false;
					}
				}
			}
			if (success) { Scheduler.CancelTimeout(e); }
			return success;
		}
		protected void CompleteReadyWaiters()
		{
			// Completed waiters are removed from the set here, so later calls do not complete the
			// same event again.
			foreach (var wr in _readywaiters.ToList())
			{
				if (CompleteInTerminalState(wr)) { _readywaiters.Remove(wr); }
			}
		}
		protected sealed override void OnEnterReady()
		{
			base.OnEnterReady();
			if (Verbose) { Log.Debug("M2489-22: domain " + Name.Quote() + " ready in state [" + DebugState + "]."); }
			Exception? e;
			// Builds the failure exception for the warning: no errors gives a
			// DomainAcquireException, exactly one error is used as it is, and two or more are
			// wrapped in an AggregateException.
			if (State is Failed)
			{
				if (!Errors.Any())
				{
					e = new DomainAcquireException("E2172-01: [" + this + "] failed for unknown reason.");
				}
				else
				{
					if (Errors.Count() == 1)
					{
						e = Errors.TheOneAndOnly();
					}
					else
					{
						e = new AggregateException("E2134-36: domain " + Name + " manifest resolution failed.", Errors);
					}
				}
				Warning("W2056-09: domain " + Name.Quote() + " search failed:\n" + e.ToSummaryString());
			}
			else
			{
				e = null;
			}
			// Waiters are released before the ready notification is sent.
			CompleteReadyWaiters();
			NotifyDomainReady();
		}
	}
}
