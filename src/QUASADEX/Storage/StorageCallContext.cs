/*
 * Keeps a per-thread stack of storage call contexts, linked from the innermost context outwards.
 * Creating a context pushes it and disposing it restores its predecessor, so nested using blocks
 * form a scope. Static queries walk this chain from the innermost context: Storage and GetValue
 * return the nearest value of a given type, and IsEncryption and IsCompression test whether any
 * modifier of that kind is active. Modifier subclasses carry no value and act only as markers
 * through their type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common;

using QUASADEX.Interfaces;


namespace QUASADEX.Storage
{
    public class StorageCallContext : IDisposable
    {
        /// <summary>
        /// Innermost context for each thread. Contexts created on one thread are invisible to every
        /// other thread.
        /// </summary>
        private static readonly ThreadLocal<StorageCallContext> _current;

        private readonly StorageCallContext _previous;
        private          bool               _disposed;

        /// <summary>
        /// Nearest IStorageHandle in the chain, or null when none is set.
        /// </summary>
        public static IStorageHandle            Storage       => GetValue<IStorageHandle>();
        public        object                    Value         { get; private set; }
        /// <summary>
        /// True when any context in the current chain, not only the innermost, is an encryption
        /// modifier.
        /// </summary>
        public static bool                      IsEncryption  { get { if ( GetContexts().Any ( c => c is EncryptionStorageContextModifier   ) ) return true; return false; } }
        /// <summary>
        /// True when any context in the chain is a compression modifier.
        /// </summary>
        public static bool                      IsCompression { get { if ( GetContexts().Any ( c => c is CompressionStorageContextModifier  ) ) return true; return false; } }

        static StorageCallContext()
        {
            _current = new ThreadLocal<StorageCallContext>();
        }

        /// <summary>
        /// Used only to create an unbound context object derived from this class.
        /// </summary>
        protected StorageCallContext ()
        {
            // Pushes this context. Disposal must happen on the same thread and in reverse order of
            // creation, or the current pointer is reset to the wrong context.
            _previous = _current.Value;
            _current.Value = this;
        }

        public StorageCallContext ( IStorageHandle storage ) : this()
        {
            Value = storage;
        }

        public StorageCallContext ( IEnumerable<IStorageHandle> storagelist ) : this()
        {
            var count = storagelist.Count();

            // An empty list leaves Value null, so this context does not hide any storage further
            // out.
            if ( count == 1 )
                Value = storagelist.First();
            else if ( count > 1 )
                throw new NotImplementedException( "TODO: support multiple storages?" );
        }

        public void Dispose
        (
        )
        {
            Dispose ( true );
        }

        protected virtual void Dispose
        (
            bool disposing
        )
        {
            // Pops this context by restoring the one that was current when it was created. A
            // repeated Dispose does nothing.
            if ( !_disposed )
            {
                _disposed      = true;
                _current.Value = _previous;
            }
        }

        /// <summary>
        /// Lazy iterator that reads the current context when enumeration begins, not when the
        /// method is called.
        /// </summary>
        public static IEnumerable<StorageCallContext> GetContexts ()
        {
            var context = _current.Value;

            while ( context != null )
            {
                yield return context;
                context = context._previous;
            }
        }

        /// <summary>
        /// Returns default(T) when no context in the chain holds a value of type T.
        /// </summary>
        public static T GetValue<T> ()
        {
            return GetContexts ()
                  .Select            ( e => e.Value ).
                      OfType<T>         ().
                       FirstOrDefault (); // don't Cast/Single (fails) or First (throws if not found)
        }
    }

    /// <summary>
    /// Base for marker contexts. They set no Value, so they never affect GetValue or Storage.
    /// </summary>
    public abstract class StorageContextModifier : StorageCallContext
    {
        protected StorageContextModifier()
        {
        }
    }

    // usage example:
    //      using ( new EncryptionStorageContextModifier() )
    //      { // ... }
    public class EncryptionStorageContextModifier : StorageContextModifier
    {
        public EncryptionStorageContextModifier()
        {
        }
    }

    // usage example:
    //      using ( new CompressionStorageContextModifier() )
    //      { // ... }
    public class CompressionStorageContextModifier : StorageContextModifier
    {
        public CompressionStorageContextModifier()
        {
        }
    }

    public class FragmentationStorageContextModifier : StorageContextModifier
    {
        public FragmentationStorageContextModifier()
        {
        }
    }

    // usage example:
    //      using ( new SectionStorageContextModifier() )
    //      { // ... }
    public class SectionStorageContextModifier : StorageContextModifier
    {
        public SectionStorageContextModifier()
        {
        }
    }

}
