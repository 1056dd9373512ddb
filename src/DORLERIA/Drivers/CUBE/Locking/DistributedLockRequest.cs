/*
 * Runs one distributed lock on a CUBE anchor as an event-driven state machine. Acquire moves from
 * Initial to Subscribing, which attaches a lock record holding the token, an X or S index and a
 * 30-second expiry, and then Inquiry asks whether the lock is held. Granted completes the acquire
 * task; otherwise Waiting re-inquires after 3 seconds or on an anchor notification. Release or
 * Dispose detaches the record, and after a dispose the request moves on to Final. Final fails any
 * pending acquire, cancels the poll timer and unregisters from notifications and from the parent
 * driver.
 */
using DRATAVEL.Data;
using DRATAVEL.Network;
using DORLERIA.Publications;
using DORLERIA.Notifications;
using Common;
using Common.Stateful;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DRATAVEL;
using Security.Context;

namespace DORLERIA.Drivers.CUBE.Locking
{
	using System.Diagnostics;

	internal class DistributedLockRequest: StatefulObject, DORLERIA.Repositories.IDistributedLockHandle
	{
	
        /// <summary>
        /// Shared counter giving each request a distinct number for ToString.
        /// </summary>
        private static int _seed;

        private int _id;

		/// <summary>
		/// Notification service from the parent, fetched on the first install and reused
		/// afterwards.
		/// </summary>
		private INotificationService _notifications;

		private INotificationListener _listener;

		public byte[] AnchorKey
		{
			get;
		}

		public ICUBE4365Client Client => Parent.Client;

		public bool Exclusive
		{
			get;
		}

		protected CubeLockingDriver Parent
		{
			get;
		}

		public ISecurityContext Security => Parent.Security;

		public string Scope
		{
			get;
		}

		/// <summary>
		/// 32 random bytes identifying this request's lock record; also sent as the attachment's
		/// ContentKey.
		/// </summary>
		public byte[] Token
		{
			get;
		}

		/// <summary>
		/// Base32 form of Token.
		/// </summary>
		internal string TokenKey
		{
			get;
		}

		/// <summary>
		/// The pending acquire event; CompleteTrigger clears it so the caller's task completes only
		/// once.
		/// </summary>
		private AcquireEvent Trigger
		{
			get;
			set;
		}

		/// <summary>
		/// Seconds between polls while Waiting.
		/// </summary>
		private double InquiryInterval => 3d;

		/// <summary>
		/// Set by Dispose so a finished release continues to Disposing instead of stopping at
		/// Released.
		/// </summary>
		private bool WasDisposed
		{
			get;
			set;
		}
		/// <summary>
		/// Makes notification registration happen once, on the first entry to Waiting, and tells
		/// Final whether to unregister.
		/// </summary>
		private bool WasSubscribed
		{
			get;
			set;
		}
		public string LockContentType => "x-cube/P4609-39-DLM";

		/// <summary>
		/// Seconds until an attached lock record expires, counted from each attach.
		/// </summary>
		public double MaximumLockLifeTime => 30d;

		public DistributedLockRequest(CubeLockingDriver parent, byte[] anchorkey, bool exclusive = true, string scope = null)
		{
			AnchorKey = anchorkey ?? throw new ArgumentNullException(nameof(anchorkey));
			Parent = parent ?? throw new ArgumentNullException(nameof(parent));
			Exclusive = exclusive;
			Scope = scope;
            _id = Interlocked.Increment(ref _seed);
			Token = CreateToken();
			TokenKey = Token.ToBase32();
			// Each event type used by this class is routed to its handler here.
			AddHandler<AcquireEvent>(ProcessAcquire);
			AddHandler<SubscribeCompleteEvent>(ProcessSubscribeComplete);
			AddHandler<NotificationStatusEvent>(ProcessNotificationStatus);
			AddHandler<AnchorAttachmentEvent>(ProcessAnchorAttachment);
			AddHandler<InquiryCompleteEvent>(ProcessInquiryComplete);
			AddHandler<InquiryStartEvent>(ProcessInquiryStart);
			AddHandler<ReleaseEvent>(ProcessRelease);
			AddHandler<DisposeEvent>(ProcessDispose);
			AddHandler<ErrorEvent>(ProcessError);
		}

        public override string ToString() => "CUBEDLM(" + _id.ToString() + ")";

		protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(CubeLockingDriver));

		[Conditional("DEBUG")]
		private void TraceLock(string message)
		{
			if (Verbose)
			{
				// Exclusive locks log at Debug and shared ones at Verbose; the Conditional
				// attribute removes calls to TraceLock outside DEBUG builds.
				Log.Create(Exclusive ? Common.LogSeverity.Debug : Common.LogSeverity.Verbose).WithHeader("M4610-04: CDLM " + message + " " + AnchorKey.To20String()).Submit();
			}
		}
		/// <summary>
		/// Only sets the flag and queues a release; the detach and the final cleanup follow later
		/// through the state machine.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			WasDisposed = true;
			QueueEvent(new ReleaseEvent());
		}

		/// <summary>
		/// The returned task completes when the lock is granted, or with the error on failure,
		/// timeout or disposal; it is accepted only in Initial.
		/// </summary>
		public System.Threading.Tasks.Task Acquire(TimeSpan? timeout = default(TimeSpan?))
		{
            return QueueEvent(new AcquireEvent(timeout)).Task;
        }

		protected override void OnEnterState(StatefulObject.StateBase snew)
		{
			base.OnEnterState(snew);
			if (snew is Subscribing)
			{
				// The attach outcome returns as a SubscribeCompleteEvent carrying any fault.
				AttachRequest().ContinueWith((Task<AttachResponse> t) => QueueEvent(new SubscribeCompleteEvent(t.Exception)));
			}
			else if (snew is Inquiry)
			{
				// Granted is true only when the query ran to completion and returned true; a fault
				// becomes the event's Error.
				InquiryRequest().ContinueWith((Task<bool> t) => QueueEvent(new InquiryCompleteEvent(t.Exception, t.Status == TaskStatus.RanToCompletion && t.Result)));
			}
			else if (snew is Failed)
			{
				Failed failed = (Failed)snew;
				// A timeout can fail the request while Waiting, whose poll then has nothing to do.
				Common.TimerScheduler.Instance.CancelTimeout(this);
				CompleteTrigger(failed.Error);
			}
			else if (snew is Granted)
			{
				TraceLock("+++++");
				CompleteTrigger();
			}
			else if (snew is Waiting)
			{
				// Each entry to Waiting schedules a single poll, so polling continues only because
				// each inquiry that is not granted re-enters Waiting.
				ScheduleTimer();
				if (!WasSubscribed)
				{
					WasSubscribed = true;
					NotificationsInstall().ContinueWith((Task t) => QueueEvent(new NotificationStatusEvent(t.Exception)));
				}
			}
			else if (snew is Releasing)
			{
				// Detach completion reuses SubscribeCompleteEvent; ProcessSubscribeComplete tells
				// the two apart by the Releasing state.
				DetachRequest().ContinueWith((Task<AttachResponse> t) => QueueEvent(new SubscribeCompleteEvent(t.Exception)));
			}
			else if (snew is Disposing)
			{
				// Disposing moves on at once by queuing a DisposeEvent, which leads to Final.
				QueueEvent(new DisposeEvent());
			}
			else if (snew is Final)
			{
				OnEnterFinal();
			}
		}
		private void OnEnterFinal()
		{
			// An acquire still pending on reaching Final completes with ObjectDisposedException.
			CompleteTrigger(new ObjectDisposedException("DistributedLockRequest"));
			Common.TimerScheduler.Instance.CancelTimeout(this);
			NotificationsUnRegister();
			Parent.UnRegister(this);
		}

		private void ScheduleTimer()
		{
			// After InquiryInterval seconds an InquiryStartEvent is queued.
			Common.TimerScheduler.Instance.SetTimeout(this, InquiryInterval, delegate
			{
				QueueEvent(new InquiryStartEvent());
			});
		}

		private void ProcessAcquire(AcquireEvent e)
		{
			// flag marks that the acquire was accepted, so its completion is left to
			// CompleteTrigger; otherwise it completes here with the error.
			bool flag = false;
			Exception error = null;
			try
			{
				if (base.State is Initial)
				{
					Trigger = e;
					// A timed-out acquire fails as any other error does; a completed one cancels it.
					if (e.Timeout is TimeSpan timeout)
					{
						// The timer is keyed by the event itself, which lets CompleteTrigger
						// cancel it through the same trigger object.
						Common.TimerScheduler.Instance.SetTimeout(e, timeout.TotalSeconds, () => QueueEvent(new ErrorEvent(new TimeoutException("E4609-41: lock acquisition timeout."))));
					}
					SetState(new Subscribing());
					flag = true;
				}
				else
				{
					throw new InvalidOperationException("E4609-40: cannot acquire in state [" + base.State + "].");
				}
			}
			catch (Exception ex)
			{
				error = ex;
			}
			if (!flag)
			{
				e.Complete(error);
			}
		}

		private void ProcessSubscribeComplete(SubscribeCompleteEvent e)
		{
			if (base.State is Subscribing)
			{
				if (e.Error == null)
				{
					SetState(new Inquiry());
				}
				else
				{
					QueueEvent(new ErrorEvent(e.Error));
				}
			}
			else if (base.State is Releasing)
			{
				TraceLock("-----");
				// A release started by Dispose goes on to Disposing and then Final; a plain
				// release stops in Released.
				if (!WasDisposed)
				{
					SetState(new Released());
				}
				else
				{
					SetState(new Disposing());
				}
			}
			else
			{
				ReportUnhandledEvent(e);
			}
		}

		/// <summary>
		/// The registration outcome does not change state; Waiting still polls on its timer.
		/// </summary>
		private void ProcessNotificationStatus(NotificationStatusEvent e)
		{
		}

		/// <summary>
		/// A notification only counts in Waiting, where it starts an inquiry at once instead of
		/// waiting for the timer; in other states it is dropped.
		/// </summary>
		private void ProcessAnchorAttachment(AnchorAttachmentEvent e)
		{
			if (base.State is Waiting)
			{
				SetState(new Inquiry());
			}
		}
		/// <summary>
		/// A poll firing outside Waiting is reported as unhandled.
		/// </summary>
		private void ProcessInquiryStart(InquiryStartEvent e)
		{
			if (base.State is Waiting)
			{
				SetState(new Inquiry());
			}
			else
			{
				ReportUnhandledEvent(e);
			}
		}

		private void ProcessInquiryComplete(InquiryCompleteEvent e)
		{
			if (base.State is Inquiry)
			{
				if (e.Error == null)
				{
					if (e.Granted)
					{
						SetState(new Granted());
					}
					else
					{
						SetState(new Waiting());
					}
				}
				else
				{
					QueueEvent(new ErrorEvent(e.Error));
				}
			}
			else
			{
				ReportUnhandledEvent(e);
			}
		}
		
		private void ProcessRelease(ReleaseEvent e)
		{
			// A second release while Releasing is ignored, and a release in Final is reported as
			// unhandled.
			if (!(base.State is Final) && !(base.State is Releasing))
			{
				SetState(new Releasing());
			}
			else
			{
				if (base.State is Releasing)
				{
					return;
				}
				ReportUnhandledEvent(e);
			}
		}

		private void ProcessDispose(DisposeEvent e)
		{
			if (!(base.State is Final))
			{
				SetState(new StatefulObject.Final());
			}
		}

		private void ProcessError(ErrorEvent e)
		{
			// Errors arriving in Failed, Disposing or Final are dropped, so only the first error
			// reaches the acquire.
			if (!(base.State is Failed) && !(base.State is Disposing) && !(base.State is Final))
			{
				Exception ex = e.Error.PruneToSignificant();
				Warning(true, "W4609-43: failed in state [" + base.State + "]: " + ex.Message, ex);
				SetState(new Failed(ex));
			}
		}

		private async System.Threading.Tasks.Task NotificationsInstall()
		{
			// Parent.Notifications is awaited only the first time.
			_notifications = _notifications ?? await Parent.Notifications;
			await _notifications.RegisterListener(AnchorKey, NotificationReceive);
		}
		/// <summary>
		/// Any notification on the anchor triggers a re-inquiry, whatever it contains.
		/// </summary>
		private void NotificationReceive(object sender, NotificationEventArgs e)
		{
			QueueEvent(new AnchorAttachmentEvent());
		}
		private void NotificationsUnRegister()
		{
			// Unregisters only if registration was started.
			if (WasSubscribed)
			{
				_notifications?.UnRegisterListener(AnchorKey, NotificationReceive);
			}
		}
		private AttachParameters BuildAttachmentParameters()
		{
			// Index X marks an exclusive lock and S a shared one; Expires is 30 seconds after now
			// in UTC.
			return new AttachParameters
			{
				Expires = DateTime.UtcNow.AddSeconds(MaximumLockLifeTime),
				ContentType = LockContentType,
				Index = (Exclusive ? "X" : "S"),
				ContentKey = Token
			};
		}

		private AttachmentAccessControl BuildAccessControl()
		{
			// Grants read access on the record to Scope, or to the driver's user name when no
			// scope is given.
			string object_name = Scope ?? Parent.UserName;
			return new AttachmentAccessControl
			{
				Entries = new List<AccessControlEntry>
				{
					new AccessControlEntry
					{
						UserName = object_name,
						Privilege = AccessPrivilege.Read
					}
				}
			};
		}

		private async Task<AttachResponse> AttachRequest()
		{
			AttachParameters apar = BuildAttachmentParameters();
			apar.AccessControl = BuildAccessControl();
			// The record is signed only when a security context exists.
			if (Security != null)
			{
				apar.Signature = CubeExtensions.ComputeAttachmentSignature(Security, AnchorKey, apar);
			}
			AttachResponse response = await Client.Attach(AnchorKey, apar);
			return response;
		}
		private async Task<AttachResponse> DetachRequest()
		{
			_listener?.Dispose();
			_listener = null;
			// Detach rebuilds the same parameters, so the ContentKey is this request's token; no
			// access control or signature is added.
			AttachParameters apar = BuildAttachmentParameters();
			apar.ActionCode = AttachAction.Detach;
			return await Client.Attach(AnchorKey, apar);
		}
		private Task<bool> InquiryRequest()
		{
			// Whether the lock is held is decided by DistributedLockQuery for this request.
			return new DistributedLockQuery(this).IsLockHeld();
		}
        
		private static byte[] CreateToken()
		{
			// 32 bytes from a cryptographic random generator make token collisions between
			// requests negligible.
			byte[] array = new byte[32];
			System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(array);
			return array;
		}

		/// <summary>
		/// Clears Trigger before completing so later calls do nothing; the caller's task is
		/// completed on DeferredCompletionWorker, not inside the state handler.
		/// </summary>
		private void CompleteTrigger(Exception error = null)
		{
			AcquireEvent trigger = Trigger;
			if (trigger != null)
			{
				Trigger = null;
				Common.TimerScheduler.Instance.CancelTimeout(trigger);
				DeferredCompletionWorker.Instance.QueueWork(delegate
				{
					trigger.Complete(error);
				});
			}
		}

		private class Subscribing : StatefulObject.StateBase
		{
			public Subscribing()
			{
		}
		}
		private class Inquiry : StatefulObject.StateBase
		{
		}

		private class Granted : StatefulObject.StateBase
		{
		}

		private class Waiting : StatefulObject.StateBase
		{
		}

		private class Releasing : StatefulObject.StateBase
		{
		}

		private class Released : StatefulObject.StateBase
		{
		}

		private class Disposing : StatefulObject.StateBase
		{
		}

		/// <summary>
		/// Holds the error handed to the pending acquire when this state is entered.
		/// </summary>
		private class Failed : StatefulObject.StateBase
		{
			public Exception Error
			{
				get;
			}

			public Failed(Exception error)
			{
				Error = error;
			}
		}

		/// <summary>
		/// Waitable event whose task Acquire returns; a null Timeout sets no timer, so the request
		/// waits until granted, failed or disposed.
		/// </summary>
		private class AcquireEvent : StatefulObject.WaitableEventTaskBase<int>
		{
			public TimeSpan? Timeout;

			public AcquireEvent(TimeSpan? timeout)
			{
				Timeout = timeout;
			}
		}

		private class SubscribeCompleteEvent : StatefulObject.EventBase
		{
			public Exception Error
			{
				get;
			}

			public SubscribeCompleteEvent(Exception error)
			{
				Error = error;
			}
		}
		private class InquiryStartEvent : StatefulObject.EventBase
		{
		}
		private class InquiryCompleteEvent : StatefulObject.EventBase
		{
			public Exception Error
			{
				get;
			}

			public bool Granted
			{
				get;
			}

			public InquiryCompleteEvent(Exception error, bool granted)
			{
				Granted = granted;
				Error = error;
			}
		}

		private class NotificationStatusEvent : StatefulObject.EventBase
		{
			public Exception Error
			{
				get;
			}

			public NotificationStatusEvent(Exception error)
			{
				Error = error;
			}
		}

		private class AnchorAttachmentEvent : StatefulObject.EventBase
		{
		}

		private class ErrorEvent : StatefulObject.EventBase
		{
			public Exception Error
			{
				get;
			}

			public ErrorEvent(Exception error)
			{
				Error = error;
			}
		}

		private class ReleaseEvent : StatefulObject.EventBase
		{
		}

		private class DisposeEvent : StatefulObject.EventBase
		{
		}

		
	}
}
