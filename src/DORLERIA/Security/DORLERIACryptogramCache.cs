/*
 * Resolves a cryptogram source to publication protection by asking the registered handlers in
 * turn. A single instance lives in a Lazy, and Reset replaces that Lazy. The constructor binds two
 * event types to their processors. RegisterHandler and Lookup only queue events: registration
 * edits the handler set and switches between Active and Inactive by whether the set is empty.
 * Decryption copies the set under the same lock and tries each handler until one returns available
 * protection, then completes the event's task with that result or with an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DORLERIA;
using DORLERIA.Security.Data;
using Common;
using Common.Collections;
using Common.Stateful;

namespace DORLERIA.Security
{
	/// <summary>
	/// Provides logic to resolve cryptogram decryptions.
	/// </summary>
	public class DORLERIACryptogramCache : StatefulObject
	{
		#region Instance

		private static Lazy<DORLERIACryptogramCache> _instance;

		public static DORLERIACryptogramCache Instance => _instance.Value;

		public static bool IsActive => Instance.State is Active;

		#endregion

		#region Singleton

		static DORLERIACryptogramCache()
		{
			// Runs Reset so that _instance is never null when first read; the instance itself is
			// built only on the first access to Instance.
			Reset();
		}

		private DORLERIACryptogramCache()
		{
			AddHandler<RegisterHandlerEvent>(ProcessRegisterHandler);
			AddHandler<DecryptEvent>(ProcessDecrypt);
		}

		protected bool Verbose => false;

		public static void Reset()
		{
			// Only an instance that was actually created is disposed, so a reset does not build
			// one just to dispose it.
			if (_instance?.IsValueCreated == true)
				_instance.Value?.Dispose();

			_instance = new Lazy<DORLERIACryptogramCache>(() =>
				new DORLERIACryptogramCache());
		}

		public static void RegisterHandler(ICryptogramHandler handler, bool remove = false)
		{
			Instance.QueueEvent<RegisterHandlerEvent>(
				new RegisterHandlerEvent(handler, remove));
		}

		public static Task<IPublicationProtection> Lookup(CryptogramSource argument)
		{
			return Instance.QueueEvent<DecryptEvent>(
				new DecryptEvent(argument)).Task;
		}

		#endregion

		#region States

		private class Inactive : StateBase
		{
			public Inactive()
			{
			}
		}

		private class Active : StateBase
		{
			public Active()
			{
			}
		}

		#endregion

		#region Events
		
		private class RegisterHandlerEvent : EventBase
		{
			public ICryptogramHandler Handler { get; }
			public bool Remove { get; }

			public RegisterHandlerEvent(ICryptogramHandler handler, bool remove)
			{
				Handler = handler;
				Remove = remove;
			}
		}

		private class DecryptEvent : WaitableEventTaskBase<CryptogramSource,
			IPublicationProtection>
		{
			public DecryptEvent(CryptogramSource parameters) : base(parameters)
			{
			}
		}

		#endregion

		#region Implementation

		/// <summary>
		/// Shared between registration and decryption, so both lock on it; handlers are tried in
		/// the order this set enumerates.
		/// </summary>
		private readonly OrderedSet<ICryptogramHandler> _handlers =
			new OrderedSet<ICryptogramHandler>();

		private void ProcessRegisterHandler(RegisterHandlerEvent e)
		{
			lock (_handlers)
			{
				if (e.Remove)
					_handlers.Remove(e.Handler);
				else
					_handlers.Add(e.Handler);

				// The state follows emptiness: adding the first handler sets Active and removing
				// the last sets Inactive. The type checks keep an already matching state from
				// being replaced by a new object.
				if (_handlers.Any())
				{
					if (!(State is Active))
						SetState(new Active());
				}
				else
				{
					if (!(State is Inactive))
						SetState(new Inactive());
				}
			}
		}

		private void ProcessDecrypt(DecryptEvent e)
		{
			var queued = false;
			Exception err = null;

			try
			{
				ICryptogramHandler[] handlers;

				lock (_handlers)
				{
					// A snapshot lets handlers be added or removed while decryption awaits,
					// without holding the lock across awaits.
					handlers = _handlers.ToArray();
				}

				// DecryptWork is async void and completes the event itself, so queued marks that
				// completion has been handed over.
				DecryptWork(e, handlers);
				queued = true;
			}
			catch (Exception ex)
			{
				err = ex;
			}

			// Completes here only when work was never started, for example if the snapshot threw.
			if (!queued)
				e.Complete(err);
		}

		private async void DecryptWork(DecryptEvent e, ICryptogramHandler[] handlers)
		{
			Exception error = null;
			IPublicationProtection result = null;

			try
			{
				foreach (var handler in handlers)
				{
					IPublicationProtection pp;

					try
					{
						// A throwing handler is logged as a warning and the next one is tried, so
						// one failure does not end the lookup.
						pp = await handler.TryDecrypt(e.Parameters);
					}
					catch (Exception ex)
					{
						Warning(Verbose, "W5107-05: DORLERIA cryptogram handler failed:",
							ex);
						continue;
					}

					// A null result or an unavailable result is skipped, and the first available
					// one wins.
					if (pp?.IsAvailable == true)
					{
						result = pp;
						break;
					}
				}

				// With no handlers, or none succeeding, the error names the content key as
				// formatted by DigestFormatter.
				if (result != null)
					e.Result = result;
				else
					error = new ApplicationException(
						"E5001-04: cryptogram " +
						DigestFormatter.To20String(e.Parameters.ContentKey) +
						" could not be decrypted.");
			}
			catch (Exception ex)
			{
				error = ex;
			}

			// Every path reaches this single Complete call, carrying either the set result or an
			// error.
			e.Complete(error);
		}

		#endregion
	}
}
