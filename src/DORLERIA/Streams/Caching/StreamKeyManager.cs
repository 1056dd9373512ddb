using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using DORLERIA.Diagnostics;

namespace DORLERIA.Streams.Caching
{
	using Abstract;
	using Diagnostics;

	/// <summary>
    /// This class maintains a collection of streamkeys and enables a finite state machine
    /// to be attached to each key. The FSM is created through a factory that receives
    /// the stream key it is attached to.
    /// </summary>
	public class StreamKeyManager
	{
		#region Static

		/// <summary>
		/// Lazy construction is thread-safe by default, so concurrent first callers all see the
		/// same manager and map.
		/// </summary>
		private static readonly Lazy<StreamKeyManager> _instance = new Lazy<StreamKeyManager>(
			() => new StreamKeyManager()
		);
		#endregion

		#region Constructors

		private StreamKeyManager()
		{
			// Arrays compare by reference unless a comparer is given, so ByteArrayComparer makes
			// two equal digests map to the same entry.
			_smap = new Dictionary<Byte[], StreamEntry>(new ByteArrayComparer());
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets the singleton instance of the maanger.
		/// </summary>
		public static StreamKeyManager Instance
		{
			get { return _instance.Value; }
		}

		protected Boolean Verbose
		{
			get { return ClassTrace.IsTraceEnabled(typeof(StreamKeyManagerTraceFlag)); }
		}
		#endregion

		#region Methods

		/// <summary>
		/// This method outputs a message to the out stream with a standard
		/// header, given that the specified condition is satisfied.
		/// </summary>
		protected static void Trace(Boolean condition , String message , params Object[] data)
		{
			if (condition)
			{
				Log.CreateDebug().WithHeader("[{0,-30}] {1}" , "StreamKeyManager" , message).WithData(data).Submit();
			}
		}

		/// <summary>
		/// This method outputs a warning message to the out stream with a standard
		/// header, given that the specified condition is satisfied.
		/// </summary>
		protected static void Warning(Boolean condition, String message, params Object[] data)
		{
			if (condition)
			{
				Log.CreateWarning().WithHeader("[{0,-30}] {1}", "StreamKeyManager", message).WithData(data).Submit();
			}
		}

		public static void Clear() => Instance.ClearAll();

		/// <summary>
		/// Always creates an entry for an unknown digest, so every load registers the key.
		/// </summary>
		public static StreamKey LoadKey(Byte[] digest) => Instance.GetEntry(digest);

		/// <summary>
		/// Accepts the offered candidate (<paramref name="digest"/>) and 'interns'
		/// it by retaining it only if it was unique. Returns the accepted key.
		/// </summary>
		public static Byte[] Intern(Byte[] digest)
		{
			return (digest == null) ? null : Instance.GetEntry(digest).Digest;
		}
		
		/// <summary>
		/// This method attaches a local FSM to the specified stream-key.
		/// The FSM is only ever created once per stream key. Subsequent
		/// calls will return the previously created instance. If the
		/// exact type provided to each instance differs then the results
		/// are undefined.
		/// </summary>
		public static T Attach<T>(Byte[] digest, Func<StreamKey,T> factory, Boolean reuse = true)
		{
			T instance = default(T);
			var entry = Instance.GetEntry(digest);

			if (entry != null)
			{
				instance = entry.Attach<T>(factory , reuse);
			}

			return instance;
		}

		/// <summary>
		/// Returns a previously registered FSM of the specified type or returns null if the
		/// FSM was not previously registered.
		/// </summary>
		public static T Query<T>(Byte[] digest) where T : class
		{
			// Passes false so a query never creates an entry for an unknown digest.
			var entry = Instance.GetEntry(digest, false);
			
			return (entry == null) ? default(T) : entry.Query<T>();
		}

		/// <summary>
		/// Returns the enumeration of attached items matching a given type.
		/// </summary>
		public IEnumerable<T> GetAttached<T>() where T : class
		{
			// The list is built inside the lock so callers enumerate a snapshot rather than the
			// live dictionary.
			lock (_smap)
			{
				return _smap.Select(p => p.Value.Query<T>()).OfType<T>().ToList();
			}
		}

		/// <summary>
		/// Detaches an instance of a given type from the specified stream key.
		/// </summary>
		public Boolean Detach<T>(Byte[] digest)
		{
			Boolean detached = false;
			var entry = GetEntry(digest, false);

			if (entry != null)
			{
				detached = entry.Detach<T>();
			}

			return detached;
		}

		private StreamEntry GetEntry(Byte[] digest, Boolean createif = true)
		{
			StreamEntry entry;

			lock (_smap)
			{
				// An entry is created only when the lookup fails and createif is true; otherwise
				// entry stays null.
				if (!_smap.TryGetValue(digest, out entry) && createif)
				{
					// The key is copied so a caller that later changes its array cannot alter a
					// stored key and break the hash lookup.
					digest = CloneDigest(digest);
					entry = new StreamEntry(digest);
					_smap.Add(digest, entry);
					Trace(Verbose , "M4258-23: stream-key " + digest.ToBase32() + " inserted.");
				}
			}

			// This runs after the lock is released, so the warning is logged without holding the
			// map.
			if (entry == null)
			{
				Warning(Verbose , "M4436-12: stream-key " + digest.ToBase32() + " not found.");
			}

			return entry;
		}

		private Byte[] CloneDigest(Byte[] digest)
		{
			// Copies exactly digest.Length bytes; a null digest would already have thrown in the
			// dictionary lookup.
			var copy = new Byte[digest.Length];
			Array.Copy(digest, copy, copy.Length);
			return copy;
		}

		private void ClearAll()
		{
			lock (_smap)
			{
				// Entries are dropped without disposing their attachments; later loads build fresh
				// entries.
				_smap.Clear();
			}
		}
		#endregion

		#region StreamEntry

		private class StreamEntry : StreamKey
		{
			#region Properties

			protected Object SyncRoot { get; }

			public override Byte[] Digest { get; }

			private Dictionary<Type,Object> Attachments { get; }
			#endregion

			#region Constructors

			public StreamEntry(Byte[] digest)
			{
				Digest = digest;
				Attachments = new Dictionary<Type,Object>();
			}
			#endregion

			#region Methods

			public T Attach<T>(Func<StreamKey,T> factory , Boolean reuse)
			{
				T instance;
				var type = typeof(T);

				// The factory runs while the lock is held, so a factory that calls back into
				// Attach on this entry runs on the same thread and the lock lets it in again.
				lock (Attachments)
				{
					if (!Attachments.TryGetValue(type, out object previous))
					{
						instance = factory(this);
						Attachments.Add(type , instance);
					}
					else if (!reuse)
					{
						instance = factory(this);
						Attachments[type] = instance;
					}
					else
					{
						// The cast throws if the stored object is not a T.
						instance = (T)previous;
					}
				}

				return instance;
			}

			public T Query<T>()
			{
				var instance = default(T);
				
				lock (Attachments)
				{
					if (Attachments.TryGetValue(typeof(T), out object attached))
					{
						instance = (T)attached;
					}
				}

				return instance;
			}

			/// <summary>
			/// Detaches an instance of the provided type.
			/// </summary>
			public Boolean Detach<T>()
			{
				var type = typeof(T);

				lock (Attachments)
				{
					return Attachments.Remove(type);
				}
			}
			#endregion
		}
		#endregion

		private readonly Dictionary<Byte[],StreamEntry> _smap;
	}
}
