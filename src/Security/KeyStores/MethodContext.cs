/*
 * Scopes one key-store operation on the current thread: the outermost context takes the store's
 * lock, becomes the thread's current context, and on Dispose applies queued catalog updates before
 * releasing the lock. TranslateKey and ImportKey bring key data into the store and return the
 * object only when it has the requested subtype.
 */
namespace Security.KeyStores
{
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Common;
using Security.Interfaces;
using Security.Diagnostics;

public class MethodContext : IDisposable
{
    KeyStore _store;
    bool _entered;
    /// <summary>
    /// One value per thread, so nesting is detected only for contexts on the same thread.
    /// </summary>
    static ThreadLocal<MethodContext> _current = new ThreadLocal<MethodContext>();

    public static MethodContext Current => _current.Value;

    public MethodContext(KeyStore store)
    {
        // Nested contexts on the same thread only keep the store for their key calls; only the
        // outermost one takes the lock and flushes the queue on dispose.
        _store = store;
        if (_current.Value is not null) return;

        Monitor.Enter(_store.SyncRoot);
        _entered = true;
        _current.Value = this;

        if (ClassTrace.IsTraceEnabled(typeof(KeyStoreMethodContextTraceFlag)))
        {
            // Frame 1 is the constructor's caller, logged as "Type.Method".
            MethodBase method = new StackTrace(false).GetFrame(1).GetMethod();
            var info = method.DeclaringType.Name + "." + method.Name;
            Log.Debug("{0}\n{1}", new string('_', 80), info);
        }
    }

    public void Dispose()
    {
        if (_entered)
        {
            _entered = false;
            // The finally block releases the lock and clears the thread's context even if applying
            // the queue throws.
            try
            {
                _store.ConcludeMethod();
            }
            finally
            {
                Monitor.Exit(_store.SyncRoot);
                _current.Value = null;
            }
        }
    }

    // translates the incoming key ..
    public void TranslateKey<T>(Key key, out T result) where T : KeyObject
    {
        // A key the store already holds is reused; otherwise it is parsed and merged.
        var seo = _store.MImportKey(key);            // made to use
        if (seo is T specialized)
        {
            result = specialized;
        }
        else
        {
            // An object of the wrong subtype is removed from the store again and the caller gets
            // null.
            _store.MDiscard(seo);                    // made disused
            result = null;
        }
    }

    // translates the incoming key ..
    public void ImportKey<T>(byte[] rawdata, out T result) where T : KeyObject
    {
        // Passes a null kind to the store's parser, unlike TranslateKey, which imports with kind
        // 0.
        var seo = _store.MImportKey(null, rawdata);
        if (seo is T specialized)
        {
            result = specialized;
        }
        else
        {
            _store.MDiscard(seo);
            result = null;
        }
    }
}
}
