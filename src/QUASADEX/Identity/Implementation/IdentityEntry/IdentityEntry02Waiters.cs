using System.Collections.Concurrent;
using Common;
using QUASADEX.Commands;
using QUASADEX.Commands.Identity;
using QUASADEX.Extensions;
using QUASADEX.Handles;
using QUASADEX.Identity.Abstract;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes.Notifications;

namespace QUASADEX.Identity.Implementation.IdentityEntry
{
	abstract class IdentityEntry02Waiters : IdentityEntry01State
	{
        // Wait-ready
        //
        // The wait code here assumes all waits are depending on state change, this
        // class implmements an update wait because it may modify the result object
        // sent back to the waiter when the wait complets or fails.
        //
        // The update will use the wait state at the start of processing and the wait
        // state at the end of processing in that order, which indicates a wait may
        // have experienced no state transition and in this case is provided with the
        // returned object from thestate wait -- this view of the wait state is only
        // altered if this wait caused the state to change; i.e., it was the first
        // wait that was started and the last wait to complete or abort.
        private readonly WaitableEventQueue<WaitReadyEvent> _waiters;
		protected IdentityEntry02Waiters()
		{
			_waiters = new WaitableEventQueue<WaitReadyEvent>();

			AddHandler<WaitReadyEvent>(ProcessWaitReady);
		}
		/// <summary>
		/// Waiters finish at once in idle or failed states; otherwise they are queued until
		/// CompleteWaiters runs.
		/// </summary>
		private void ProcessWaitReady(WaitReadyEvent e)
		{
			if(State is FailedState fs)
			{
				e.Complete(fs.E.Error);
			}
			else if(State is IdleState) 
			{
				e.Complete(null);
			}
			else
			{
				_waiters.Enqueue(e);
			}
		}
		/// <summary>
		/// Takes the error from the current state, so it must be called after the state has been
		/// set.
		/// </summary>
		protected void CompleteWaiters()
		{
			var error = (this.State as FailedState)?.E?.Error;

			// Listeners are told about the change before the waiters are released.
			Parent.TriggerNotification(this,new IdentityEntryChangeNotificationStereoType());

			_waiters.Complete(error);
		} 
	}
}
