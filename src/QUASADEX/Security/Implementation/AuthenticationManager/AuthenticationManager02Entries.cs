/*
 * Caches credential entries by user name, ignoring case, and serves lookups through queued events.
 * A lookup that misses or finds an expired entry stores a pending entry and starts a background
 * task. Requests that arrive meanwhile wait in that entry until a loaded event replaces it with a
 * resolved entry or a failed event removes it. Mapped entries override any lookup and never
 * expire. The map is touched only from the event handlers, so the background task reaches it only
 * by queuing events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common;
using Security.Interfaces;
using Security.Interfaces.Authentication;

using QUASADEX.Catalog;
using QUASADEX.Commands;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Security.Credentials;
using QUASADEX.Security.Operations;



namespace QUASADEX.Security.Implementation.AuthenticationManager
{
	internal abstract class AuthenticationManager02Entries : AuthenticationManager01State
	// =================================================================================
	{
		private readonly Dictionary<string, CacheEntry> _usermap;

		protected AuthenticationManager02Entries(IExecutionTarget et)
			: base(et)
		{
			_usermap = new Dictionary<string, CacheEntry>(StringComparer.InvariantCultureIgnoreCase);

			AddHandler<CredentialLoadedEvent>(ProcessCredentialLoaded);
			AddHandler<CredentialFailedEvent>(ProcessCredentialFailed);
		}

		protected override void ProcessMapCredential(MapCredentialEvent e)
		{
			Exception error = null;
			CredentialEntry entry = e.Entry;
			try
			{
				CacheEntry old;
				bool replaced = _usermap.TryGetValue(entry.UserName, out old);
				// Waiters still parked on a pending entry for this name get the mapped entry, so
				// they are not left waiting for a lookup that will now be ignored.
				MappedCacheEntry mapped = new MappedCacheEntry(entry);
				old?.CompleteWaiters(mapped);
				_usermap[entry.UserName] = mapped;
				old?.Discard();
				// Reading entry.Identity here resolves a catalog entry's lazy identity during
				// event processing.
				Log.Information("M2244-23: {0}", "username " + entry.UserName.Quote() + " " + (replaced ? "replaced" : "added") + " mapping to [" + entry.Identity + "].");
			}
			catch (Exception ex)
			{
				error = ex;
			}
			e.Complete(error);
		}

		protected sealed override void ProcessLookupCredential(LookupCredentialEvent e)
		{
			Exception error	= null;
			CacheEntry ce;
			bool defer		= false;
			// The probe key is the bare user name, the same key under which new entries are
			// stored.
			string username	= e.UserName;
			try
			{
				// A missing or expired entry is replaced by a pending one, so only the first of
				// several concurrent requests for a name starts a lookup.
				if (!_usermap.TryGetValue(username, out ce) || ce.IsExpired)
				{
					ce?.Discard();
					ce = BeginCredentialLookup(e);
					_usermap[e.UserName] = ce;
				}
				// Pending entries keep the event and return true, leaving completion to the loaded
				// or failed handler; active entries set the result at once. On an exception defer
				// stays false, so the event completes with that error.
				defer = ce.ShouldDefer(e);
			}
			catch (Exception ex)
			{
				error = ex;
			}
			if (!defer)
				e.Complete(error);
		}

		private void ProcessCredentialLoaded(CredentialLoadedEvent e)
		{
			CacheEntry ce;
			// Mapped entries are skipped, so a lookup that was in flight when a mapping arrived
			// cannot overwrite it.
			if (_usermap.TryGetValue(e.Entry.UserName, out ce) && !(ce is MappedCacheEntry))
			{
				// A resolved entry expires 5 seconds after creation, after which the next lookup
				// starts over.
				ActiveCacheEntry active = new ResolvedCacheEntry(e.Entry);
				ce.CompleteWaiters(active);
				_usermap[e.Entry.UserName] = active;
				ce.Discard();
			}
			else
				Warning("W2373-04: event [" + e + "] did not refer to a credential entry, ignored.");
		}

		private void ProcessCredentialFailed(CredentialFailedEvent e)
		{
			CacheEntry ce;
			if (_usermap.TryGetValue(e.UserName, out ce) && !(ce is MappedCacheEntry))
			{
				ce.CompleteWaiters(e.Error);
				// Removing the entry, not caching the failure, lets the next lookup retry.
				_usermap.Remove(e.UserName);
				ce.Discard();
			}
			else
				Warning("W2373-05: event [" + e + "] did not refer to a credential entry, ignored.");
		}

		private CacheEntry BeginCredentialLookup(LookupCredentialEvent e)
		{
			PendingCacheEntry result = new PendingCacheEntry(e.UserName);
			// The work runs outside event processing; its only way back is QueueEvent.
			new Task(() => LookupWork(result, e.Requestor)).Start();
			return result;
		}

		private void LookupWork(PendingCacheEntry bucket, IPrincipalHandle requestor)
		{
			string username = bucket.UserName;
			try
			{
				// A null requestor falls back to the manager identity, which throws when none is
				// available, and that ends in a failed event.
				requestor		= requestor ?? ManagerIdentity;
				if (!IsUserNameEligibleForCatalog(username))
					throw new ArgumentException("E2373-03: username " + username.Quote() + " was not accepted.");
				// Only the name check happens here: identity resolution and the credential search
				// run later, on first access to Identity or Validator, so their failures do not
				// produce a failed event.
				CredentialEntry entry		= new CatalogCredentialEntry(username, ResolveCredentialIdentity, p => LookupCredential(p, requestor));
				QueueEvent(new CredentialLoadedEvent(entry));
			}
			catch (Exception e)
			{
				QueueEvent(new CredentialFailedEvent(username, e));
			}
		}

		protected override bool TryGetCredentialEntry(IPrincipalHandle idrequestor, string username, out CredentialEntry entry)
		// -------------------------------------------------------------------------------------------------------------------
		{
			// Must be called outside event processing, because the result comes from the queued
			// lookup event after it is handled.
			ValidateEventProcessing(inside: false);
			entry				= QueueEvent(new LookupCredentialEvent(idrequestor, username)).WaitAndValidate().Result;
			return (entry != null);
		}

		private IPrincipalHandle ResolveCredentialIdentity(CredentialEntry entry)
		{
			return Target.ResolveIdentity(entry.UserName);
		}

		private IAuthenticationCredentialValidator LookupCredential(IPrincipalHandle identity, IPrincipalHandle requestor)
		{
			using (var ec = Target.CreateContext())
			{
				// Searches, as the requestor, for this identity's credential with an
				// SmtpRelayServiceSpecifier; the context is disposed once the search returns.
				return new QUASADEX.Security.Operations.CredentialSearchOperation(ec).WithActor(requestor)
					.ForUser(identity)
					.ForService(new SmtpRelayServiceSpecifier())
					.Execute();
			}
		}

		// -------------------------------------------------------------------------
		private abstract class CacheEntry
		// =================================
		{
			public abstract string UserName { get; }

			public abstract bool ShouldDefer(LookupCredentialEvent e);
			public virtual CredentialEntry Entry => null;
			public virtual bool IsExpired => false;

			/// <summary>
			/// Default no-ops: only pending entries have waiters to complete.
			/// </summary>
			public virtual void CompleteWaiters(ActiveCacheEntry active) { }

			public virtual void CompleteWaiters(Exception error) { }

			public virtual void Discard() { }
		}
		// -------------------------------------------------------------------------
		private abstract class ActiveCacheEntry : CacheEntry
		// =========================================================
		{
			private readonly CredentialEntry _entry;
			protected readonly DateTime CreateTime;

			public override CredentialEntry Entry => _entry;

			public override string UserName => _entry.UserName;

			public ActiveCacheEntry(CredentialEntry entry)
			{
				_entry = entry;
				CreateTime = DateTime.UtcNow;
			}

			public override bool ShouldDefer(LookupCredentialEvent e)
			{
				e.Result = Entry;
				return false;
			}
		}
		// -------------------------------------------------------------------------
		private abstract class DisabledCacheEntry : CacheEntry
		// ==============================================
		{ }
		// -------------------------------------------------------------------------
		private class PendingCacheEntry : CacheEntry
		// ==============================================
		{
			private readonly WaitableEventQueue<LookupCredentialEvent> _waiters;

			public override string UserName { get; }

			public PendingCacheEntry(string username)
			{
				UserName			= username;
				_waiters			= new WaitableEventQueue<LookupCredentialEvent>();
			}

			public override bool ShouldDefer(LookupCredentialEvent e)
			{
				_waiters.Enqueue(e);
				return true;
			}

			public override void CompleteWaiters(ActiveCacheEntry active)
			{
				// Completes every queued waiter without error, each with the new entry, or with
				// null when none is given.
				_waiters.Complete(null, e => e.Result = active?.Entry);
			}

			public override void CompleteWaiters(Exception error) =>_waiters.Complete(error);
		}
		// -------------------------------------------------------------------------
		private class ResolvedCacheEntry : ActiveCacheEntry
		// ================================================================
		{
			public override bool IsExpired => CreateTime.AddSeconds(5.0) < DateTime.UtcNow;

			public ResolvedCacheEntry(CredentialEntry entry) : base(entry) { }
		}
		// -------------------------------------------------------------------------
		private class MappedCacheEntry : ActiveCacheEntry
		// ================================================================
		{
			public MappedCacheEntry(CredentialEntry entry) : base(entry) { }
		}
		// -------------------------------------------------------------------------
	}
}
