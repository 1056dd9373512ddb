/*
 * Defines the contract and shared plumbing for web session managers that handle session lookup,
 * add, expiry and removal as events. Derived layers supply the scheduler, the idle timeout,
 * identity resolution and the four Process handlers. Sessions reach the manager through the
 * explicit IWebSessionManagerToSession members, which forward to protected abstract methods. The
 * persistence hooks default to no-ops or throw, so a layer must override them before it relies on
 * them. The nested event classes carry their inputs, and the waitable ones also carry a Result and
 * a completion signal for a waiting caller.
 */
using Common;
using Communication.Diagnostics;
using Communication.Interfaces;
using Communication.Server.HTTP.Abstract;
using Communication.Server.HTTP.Messages;
using System;

using Security;

namespace Communication.Server.HTTP.Implementation.Manager
{
	#region Base

	public abstract class WebSessionManager00Abstract : IWebSessionManagerToSession
	{
		#region Anchor

		protected abstract TimerScheduler Scheduler
		{
			get;
		}

		public abstract double SessionIdleTimeout
		{
			get;
			set;
		}

		/// <summary>Gets ISecurityPrincipal identity from security-related object argument.</summary>
		/// <param name="argument">Must not be null.</param>
		/// <returns>Null if it cannot be determined.</returns>
		public abstract ISecurityPrincipal GetClientIdentity(object argument);

		#endregion

		#region Event Processing

		protected abstract void ProcessLookup(LookupEvent e);

		protected abstract void ProcessSessionAdd(SessionAddEvent e);

		protected abstract void ProcessSessionExpired(SessionExpiredEvent e);

		protected abstract void ProcessSessionRemove(SessionRemoveEvent e);

		#endregion

		protected abstract IWebBrowserSession CreateSession(byte[] id);

		#region Session Cache

		protected abstract void ScheduleExpiration(IWebBrowserSession session);

		protected abstract void ReportExpired(IWebBrowserSession session);

		#endregion

		/// <summary>
		/// Resolved through the service factory on every access; it is not cached here.
		/// </summary>
		protected ISessionDataSerializer SessionDataSerializer
		{
			get => ObjectFactory.GetService<ISessionDataSerializer>();
		}

		/// <summary>Do not consume unless it was overridden.</summary>
		protected virtual bool IsPersistSupported => false;

		/// <summary>Must not change any time while session is valid.</summary>
		public double DefaultSessionTimeout => WebSessionSettings.DefaultSessionTimeout;

		#region Logging

		/// <summary>
		/// Each trace switch queries ClassTrace on every access instead of storing the answer.
		/// </summary>
		protected virtual bool Verbose => ClassTrace.IsTraceEnabled(typeof(WebSessionLifeCycleTraceFlag));

		protected virtual bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(WebSessionEventsTraceFlag));

		protected virtual bool ShowState => ClassTrace.IsTraceEnabled(typeof(WebSessionStateTraceFlag));

		protected virtual bool ShowAuthentication => ClassTrace.IsTraceEnabled(typeof(WebSessionAuthenticationTraceFlag));

		protected virtual bool ShowIO => ClassTrace.IsTraceEnabled(typeof(WebSessionIOTraceFlag));

		protected virtual bool ShowDatabase => ClassTrace.IsTraceEnabled(typeof(WebSessionDatabaseTraceFlag));

		/// <summary>
		/// Only this helper is gated by Verbose. The type name is padded to 30 characters so that
		/// the log columns line up.
		/// </summary>
		protected virtual void Trace(string format, params object[] args)
		{
			if (this.Verbose)
			{
				Log.Debug("[" + this.GetType().Name.PadRight(30) + "] " + format, args);
			}
		}

		/// <summary>
		/// The message is passed as an argument rather than as the format string, so any braces in
		/// it are not read as placeholders.
		/// </summary>
		protected void Warning(string message) => Log.Warning("{0}", message);

		protected void TraceAuthentication(string message)
		{
			if (this.ShowAuthentication)
			{
				Log.Debug("[{0,-30}] {1}", this, message);
			}
		}

		/// <summary>
		/// Unlike the other logging helpers, cache messages are not gated by a trace flag.
		/// </summary>
		protected void TraceSessionCache(string message)
		{
			Log.Forward("{0}", message);
		}

		#endregion

		public override string ToString()
		{
			return this.GetType().Name;
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(
			bool disposing)
		{
		}

		#region IWebSessionManagerToSession

		/// <summary>
		/// Explicit implementation keeps these callbacks off the public surface while derived
		/// layers override the protected versions.
		/// </summary>
		void IWebSessionManagerToSession.ScheduleExpiration(
			IWebBrowserSession session)
		{ this.ScheduleExpiration(session); }

		void IWebSessionManagerToSession.ReportExpired(
			IWebBrowserSession session)
		{ this.ReportExpired(session); }

		#endregion

		#region Helpers

		/// <summary>
		/// The default returns null, so a cache miss in ProcessLookup yields no session unless a
		/// derived class builds one here.
		/// </summary>
		protected virtual IWebBrowserSession CreateForLoad(byte[] id)
		{
			return null;
		}

		/// <summary>All derivations that consume SAD must override.</summary>
		protected virtual ISecurityPrincipal ValidateSessionAuthenticationData(
			SessionAuthenticationData sad)
		{
			throw new NotSupportedException("E2195-20: [" + this + "] does not support SAD, override [" + nameof(ValidateSessionAuthenticationData) + "].");
		}

		protected virtual void OnPersistItem(
			IWebBrowserSession session,
			string key,
			object value)
		{
		}

		protected virtual object OnPersistLookup(
			IWebBrowserSession session,
			string key)
		{
			return null;
		}

		protected virtual void OnSessionAdded(
			IWebBrowserSession session)
		{
		}

		protected virtual void OnSessionRemoved(
			IWebBrowserSession session)
		{
		}

		/// <summary>
		/// Both persistence request handlers throw by default. Only managers that override them can
		/// serve write or lookup requests.
		/// </summary>
		protected virtual SessionManagerWriteResponse OnPersistWrite(
			SessionManagerWriteRequest request)
		{
			throw new InvalidOperationException("E2395-13: session manager [" + this + "] method [" + nameof(OnPersistWrite) + "] not supported.");
		}

		protected virtual SessionManagerLookupResponse OnPersistLookup(
			SessionManagerLookupRequest request)
		{
			throw new InvalidOperationException("E2395-14: session manager [" + this + "] method [" + nameof(OnPersistLookup) + "] not supported.");
		}

		#endregion

		#region Event Types

		protected abstract class StateBase
		{
			public override string ToString()
			{
				return this.GetType().Name;
			}
		}

		protected class Initial : StateBase
		{
		}

		protected abstract class EventBase
		{
			public override string ToString()
			{
				return this.GetType().Name;
			}
		}

		/// <summary>Base for inter-thread events.</summary>
		protected abstract class WaitableEventBase : WaitableEvent
		{
			public override string ToString()
			{
				return this.GetType().Name;
			}
		}

		/// <summary>
		/// The handler fills Result before it signals Complete, so a waiting thread reads it once
		/// the wait returns. If an exception occurs before assignment, Result stays null.
		/// </summary>
		protected class LookupEvent : WaitableEventBase
		{
			public readonly byte[] SessionKey;

			public IWebBrowserSession Result;

			public LookupEvent(
				byte[] sessionkey)
			{
				this.SessionKey = sessionkey;
			}
		}

		/// <summary>
		/// Result can differ from Session when an entry with the same identifier is already cached;
		/// in that case the cached entry is returned.
		/// </summary>
		protected class SessionAddEvent : WaitableEventBase
		{
			public readonly IWebBrowserSession Session;

			public IWebBrowserSession Result;

			public SessionAddEvent(
				IWebBrowserSession session)
			{
				this.Session = session;
			}
		}

		/// <summary>
		/// Plain events have no completion, so nothing waits for them.
		/// </summary>
		protected class SessionExpiredEvent : EventBase
		{
			public readonly IWebBrowserSession Session;

			public SessionExpiredEvent(
				IWebBrowserSession session)
			{
				this.Session = session;
			}
		}

		protected class SessionRemoveEvent : EventBase
		{
			public readonly IWebBrowserSession Session;

			public SessionRemoveEvent(
				IWebBrowserSession session)
			{
				this.Session = session;
			}

			public override string ToString() => base.ToString() + "(" + this.Session + ")";
		}

		#endregion
	}

	#endregion
}
