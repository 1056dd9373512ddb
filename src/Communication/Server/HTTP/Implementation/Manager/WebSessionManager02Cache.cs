/*
 * Builds the concrete manager behaviour in layers: a session cache keyed by identifier bytes,
 * idle-expiry timers, identity resolution, and conversion of session items into persistence
 * requests. Lookup and add run as machine events that either create cache entries or reuse
 * existing ones. An expiry timer queues an expired event, and the session's SessionExpired answer
 * decides whether a remove event follows; removal drops the entry and unloads the session.
 * GetClientIdentity unwraps sites, SAD, credentials and procedures one step at a time until a
 * principal appears. WebSessionManager0Z closes the chain and adds no members of its own.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Common;
using Communication.Interfaces;
using Communication.Server.HTTP.Messages;
using Security;
using Security.Interfaces.Authentication;

namespace Communication.Server.HTTP.Implementation.Manager
{
	#region Cache

	public abstract class WebSessionManager02Cache : WebSessionManager01State
	{
		readonly Dictionary<byte[], IWebBrowserSession> _map;

		protected WebSessionManager02Cache()
		{
			// Arrays compare by reference by default. This comparer lets two arrays holding the
			// same bytes find the same entry.
			_map = new Dictionary<byte[], IWebBrowserSession>(new ByteArrayComparer());

			this.AddHandler<PurgeCacheEvent>(ProcessPurgeCache);
		}

		protected override void ProcessLookup(
			LookupEvent e)
		{
			Exception error = null;
			IWebBrowserSession session;
			byte[] evtsession = e.SessionKey;

			try
			{
				// On a miss, CreateForLoad may supply a session. AddSession can then swap it for
				// an entry already cached under the same identifier.
				if ((session = this.TryGetSession(evtsession)) == null)
				{
					session = this.CreateForLoad(evtsession);

					if (session != null)
					{
						this.AddSession(ref session);
					}
				}

				e.Result = session;
			}
			catch (Exception x)
			{
				error = x;
			}

			// Completion happens on both success and failure and carries any exception, so a
			// waiter is released even when the lookup fails.
			e.Complete(error);
		}

		protected override void ProcessSessionAdd(
			SessionAddEvent e)
		{
			Exception error = null;
			IWebBrowserSession session, evtsession = e.Session;

			try
			{
				if (evtsession != null)
				{
					session = evtsession;

					this.AddSession(ref session);
					e.Result = session;
				}
				else
				{
					throw new ArgumentException("E2622-22: web session required.");
				}
			}
			catch (Exception x)
			{
				error = x;
			}

			e.Complete(error);
		}

		protected override void ProcessSessionRemove(
			SessionRemoveEvent e)
		{
			try
			{
				this.RemoveSession(e.Session);
			}
			catch (Exception x)
			{
				// Failures are logged and swallowed because nothing waits on a remove event.
				this.Warning("W2238-01: failed to remove session:\n" + x.ToSummaryString());
			}
		}

		void ProcessPurgeCache(
			PurgeCacheEvent e)
		{
			// Unloads every cached session but leaves the entries in the map.
			foreach (IWebBrowserSession session in _map.Values)
			{
				((IWebBrowserSessionToManager)session).Unload();
			}
		}

		/// <summary>Null if it does not exist.</summary>
		protected IWebBrowserSession TryGetSession(
			byte[] sessionkey)
		{
			IWebBrowserSession session;

			// Reads take the map lock before looking up the entry.
			lock (_map)
			{
				_map.TryGetValue(sessionkey, out session);
			}

			return session;
		}

		protected override void Dispose(
			bool disposing)
		{
			base.Dispose(disposing);

			// Purging is queued as an event rather than done inline, so it runs through the
			// machine's handler.
			this.QueueEvent(new PurgeCacheEvent());
		}

		private void AddSession(
			ref IWebBrowserSession session)
		{
			IWebBrowserSession add;
			byte[] id = session.SessionIdentifier;

			// If the identifier is already cached, the caller's reference is replaced by the
			// existing entry and no added callbacks fire. For example, two loads of one identifier
			// yield a single shared session.
			if (!_map.TryGetValue(id, out add))
			{
				lock (_map)
				{
					_map.Add(id, session);
				}

				this.TraceSessionCache("M2189-21: session " + DigestFormatter.To7String(id) + " [" + session + "] was added.");

				session.SessionAdded();
				this.OnSessionAdded(session);
			}
			else
			{
				session = add;
			}
		}

		private void RemoveSession(
			IWebBrowserSession session)
		{
			IWebBrowserSession remove;
			byte[] id = session.SessionIdentifier;

			// Removal happens only when the cached entry is this exact instance. A different
			// session object with the same identifier cannot evict the cached one.
			if (_map.TryGetValue(id, out remove) && session == remove)
			{
				lock (_map)
				{
					_map.Remove(id);
				}
				// The hook runs before Unload, while the session is still loaded.
				this.OnSessionRemoved(session);

				session.Unload();

				this.TraceSessionCache("M2238-03: session " + DigestFormatter.To7String(id) + " was unloaded.");
			}
			else
			{
				this.Warning("W2238-02: bad session argument.");
			}
		}

		class PurgeCacheEvent : EventBase
		{
		}
	}

	#endregion

	#region Timers

	public abstract class WebSessionManager03Timers : WebSessionManager02Cache
	{
		readonly TimerScheduler _scheduler;

		/// <summary>
		/// Seeded from DefaultSessionTimeout. The value is in seconds, as the adjustment log
		/// message shows.
		/// </summary>
		double _sessionidletimeout;

		protected sealed override TimerScheduler Scheduler => _scheduler;

		public sealed override double SessionIdleTimeout
		{
			get => _sessionidletimeout;
			set => this.SetSessionIdleTimeout(value);
		}

		protected WebSessionManager03Timers() : base()
		{
			_scheduler = new TimerScheduler();
			_sessionidletimeout = this.DefaultSessionTimeout;
		}

		protected override void ScheduleExpiration(
			IWebBrowserSession session)
		{
			// The timer does not remove the session itself. It queues an expired event, so the
			// decision is made on the machine.
			this.Scheduler.SetTimeout(session,
				this.SessionIdleTimeout,
				() => this.QueueEvent(new SessionExpiredEvent(session)));
		}

		protected override void ReportExpired(
			IWebBrowserSession session)
		{
			// Expiry reported by the session skips the SessionExpired check and goes straight to
			// removal.
			this.QueueEvent(new SessionRemoveEvent(session));
		}

		protected sealed override void ProcessSessionExpired(
			SessionExpiredEvent e)
		{
			IWebBrowserSession session = e.Session;

			try
			{
				// Only a true answer queues removal; otherwise the session stays cached.
				if (((IWebBrowserSessionToManager)session).SessionExpired())
				{
					this.QueueEvent(new SessionRemoveEvent(session));
				}
			}
			catch (Exception x)
			{
				Warning("W2238-03: WEB session expiration error:\n" + x.ToSummaryString());
			}
		}

		#region Helpers

		void SetSessionIdleTimeout(
			double value)
		{
			// Only an actual change is stored and logged; setting the same value does nothing.
			if (_sessionidletimeout != value)
			{
				_sessionidletimeout = value;
				Log.Debug("{0}", "M2239-04: WEB manager session-idle timeout adjusted to " + this.SessionIdleTimeout.ToString("0.000") + "s.");
			}
		}

		#endregion
	}

	#endregion

	#region Authentication

	public abstract class WebSessionManager04Authentication : WebSessionManager03Timers
	{
		public override ISecurityPrincipal GetClientIdentity(
			object argument)
		{
			ISecurityPrincipal result;

			// Each pass unwraps one layer and loops again. For example, a site whose
			// Authentication is password credentials becomes a SAD through CreateFrom.
			// ValidateSessionAuthenticationData then turns that SAD into a principal, and the base
			// version throws unless a derived class overrides it.
			while (true)
			{
				if (argument == null)
				{
					result = null;
					break;
				}

				// The principal test comes first, so an object that is both a principal and a
				// wrapper is returned directly.
				if (argument is ISecurityPrincipal security)
				{
					result = security;
					break;
				}

				if (argument is IAuthenticationSite site)
				{
					argument = site.Authentication;
					continue;
				}

				if (argument is SessionAuthenticationData sad)
				{
					argument = this.ValidateSessionAuthenticationData(sad);
					continue;
				}

				if (argument is IAuthenticationContextCredentials context)
				{
					argument = context.Remote;
					continue;
				}

				if (argument is Security.Interfaces.Passwords.IPasswordContextCredentials)
				{
					argument = Communication.Server.Authentication.SessionAuthenticationDataFactory.CreateFrom(argument);
					continue;
				}

				if (argument is WebAuthenticationProcedure procedure)
				{
					argument = procedure.Value;
					continue;
				}

				if (argument is Communication.Interfaces.IAuthenticationPrincipalSession aps)
				{
					argument = aps.Identity;
					continue;
				}

				// An unrecognised type ends the loop with a warning and a null result instead of
				// an exception.
				this.Warning("W2196-25: WEB session manager [" + this + "] was unable to obtain identity from [" + argument + "].");
				result = null;
				break;
			}

			this.TraceAuthentication("M2561-20: WEB session manager [" + this + "] accepted [" + result + "].");
			return result;
		}
	}

	#endregion

	#region Serialization

	public abstract class WebSessionManager07Conversions : WebSessionManager04Authentication
	{
		/// <summary>Before appended to response.</summary>
		protected SessionManifest ConvertToManifest(
			object context)
		{
			SessionManifest result;
			byte[] random = new byte[32];

			// 32 bytes from a cryptographic generator make each manifest unique, independent of
			// its timestamp.
			RandomNumberGenerator.Create().GetBytes(random);

			result = new SessionManifest();

			result.UniqueRandom = random;

			result.CreationTimeStamp = DateTimeEncoding.EncodeU10(UniqueTimeSource.GetUniqueTime());

			// The user agent is recorded only for HTTP contexts; otherwise it stays null.
			if (context is System.Web.HttpContextBase http)
			{
				result.UserAgent = http.Request?.UserAgent;
			}

			return result;
		}

		protected SessionManagerWriteRequest CreatePersistRequest(
			IWebBrowserSession session,
			string key,
			object value)
		{
			SessionManagerWriteRequest a = new SessionManagerWriteRequest();

			// The whole request becomes null when the value is neither null nor serializable.
			if (this.ExtractContent(value, out a.Content, out a.ContentType))
			{
				a.Timestamp = UniqueTimeSource.GetUniqueTime();
				a.SessionIdentifier = session.SessionIdentifier;
				a.ItemKey = key;

				if (value is SessionAuthenticationData sad)
				{
					// When a SAD is written, a network clone is attached alongside the serialized
					// content.
					a.SAD = sad.CloneForNetwork();
				}
			}
			else
			{
				a = null;
			}

			return a;
		}

		protected SessionManagerLookupRequest CreateLookupRequest(
			IWebBrowserSession session,
			string key)
		{
			return new SessionManagerLookupRequest
			{
				SessionIdentifier = session.SessionIdentifier,
				ItemKey = key
			};
		}

		private bool ExtractContent(
			object value,
			out byte[] content,
			out string contenttype)
		{
			contenttype = null;
			content = null;

			// A null value counts as persistable, with null content and a null content type.
			if (value == null)
			{
				return true;
			}

			if (value is IWebSessionSerializable)
			{
				this.SessionDataSerializer.Serialize(value, out contenttype, out content);
				return true;
			}

			return false;
		}
	}

	public abstract class WebSessionManager0Z : WebSessionManager07Conversions
	{
	}

	#endregion
}
