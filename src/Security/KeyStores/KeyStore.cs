/*
 * Base key store that keeps KeyObject instances by key id and by label, fills them from an
 * ICatalog and writes their changes back. The public query and import methods run inside a
 * MethodContext, which holds the store's lock; KeyObject callbacks such as IsLabelInUse,
 * LabelUpdate and QueueCatalogUpdate check that this lock is held, and ConcludeMethod applies the
 * queued changes to the catalog when the outermost context is disposed. UseCatalog attaches a
 * catalog once and passes every record to LoadKeyObject, which parses key material through the
 * subclass's OImportKey, merges it with any object already held for that id, then replays
 * qualifiers, attributes and labels before marking the key persisted. The store label can be
 * assigned only once.
 */
namespace Security.KeyStores
{
using Security.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Common;
using Common.Data;
using Security.Interfaces.KeyStores;
using Security.Interfaces.Catalogs;
using Security.Exceptions;
using Security.Methods.Asymmetric;
using Security.Diagnostics;

// abstraction: implementation of key-stores [KeyStore]
// abstraction: key-stores for memory, file-system, software or hardware
// inheritor: classes directly inheriting key-store: standard cryptography key-store
public abstract class KeyStore : ContextBoundObject, IKeyStoreImplementation
     , IKeyStoreInitializeLabel
     , IKeyStoreInitializeCatalog
     , IKeyStoreInitializeProtection
     , IKeyStoreImport
     , IKeyStoreService
     , IKeyStore2
     , IKeyStoreProvider
{
    /// <summary>
    /// Exposed as SyncRoot; MethodContext and UseCatalog enter it, and ValidateLockAcquired checks
    /// that the current thread holds it.
    /// </summary>
    private readonly object _lockobj = new object();
    /// <summary>
    /// Maps a label to the one key object that owns it; the default Dictionary comparer makes
    /// labels case-sensitive.
    /// </summary>
    readonly Dictionary<String, KeyObject> _labels;
    ISecurityProtocolInitialization _privacyprotection;
    /// <summary>
    /// Filled by QueueCatalogUpdate and applied to the catalog by ConcludeMethod.
    /// </summary>
    readonly CatalogUpdateQueue _updatequeue;
    readonly KeyCollection _keys;
    /// <summary>
    /// Collected by LoadCatalog and combined into one exception when loading fails.
    /// </summary>
    protected readonly List<Exception> _loadingerrors = new List<Exception>();

    // -----
    protected KeyStore()
    {
        _keys = new KeyCollection();
        _labels = new Dictionary<string, KeyObject>();
        _updatequeue = new CatalogUpdateQueue();
    }

    // -----
    protected ICatalog Catalog { get; private set; }

    /// <summary>
    /// When true, LoadCatalog still logs and collects failing records but does not throw.
    /// </summary>
    public bool IgnoreLoadingErrors { get; set; }

    /// <summary>
    /// Conditional("DEBUG") removes these calls and the evaluation of their arguments from builds
    /// without DEBUG.
    /// </summary>
    [Conditional("DEBUG")]
    protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
    {
        if (condition) Log.Create(severity).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
    }
    [Conditional("DEBUG")]
    protected void Trace(bool condition, string message, params object[] data)
    {
        if (condition) Trace(true, LogSeverity.Debug, message, data);
    }
    [Conditional("DEBUG")]
    protected void Trace(string message, params object[] data)
    {
        Trace(ShowVerbose, message, data);
    }

    // verbose logging of general diagnostic and other output
    protected virtual bool ShowVerbose { get => ClassTrace.IsTraceEnabled(typeof(KeyStoreVerboseTraceFlag)); }
    // show diagnostics of warning level about load or store errors
    protected virtual bool ShowWarnings { get => ShowVerbose || ClassTrace.IsTraceEnabled(typeof(KeyStoreWarningsTraceFlag)); }
    // show progress and detailed load information about operational routines
    protected virtual bool ShowLoading { get => ClassTrace.IsTraceEnabled(typeof(KeyStoreLoadingTraceFlag)); }
    // show progress and detailed information about saving to store
    protected virtual bool ShowSaving { get => ClassTrace.IsTraceEnabled(typeof(KeyStoreSavingTraceFlag)); }
    // show diagnostics about export of keys ..
    protected virtual bool ShowExport { get => ClassTrace.IsTraceEnabled(typeof(KeyStoreExportTraceFlag)); }
    [Conditional("DEBUG")]
    protected void TraceLoading(string message, params object[] data) { Trace(ShowLoading, message, data); }

    public string ToDebugString()
    {
        // Runs under a MethodContext, so the key collection is read under the lock and any queued
        // updates are flushed on exit.
        using (new MethodContext(this))
        {
            StringBuilder built = new StringBuilder();
            built.Append("store [" + GetType().Name + "]");
            if (Catalog != null)
            {
                built.Append(" catalog [" + Catalog + "]");
            }
            built.AppendLine(":");

            foreach (var seo in _keys.Keys)
            {
                // Flags take fixed columns; a private, trusted, unsaved key with a certificate
                // prints "PT C".
                built.Append(seo.KeyID.ToBase32());
                built.Append(" ");
                built.Append(seo.HasPrivate ? "P" : " ");
                built.Append(seo.IsTrusted ? "T" : " ");
                built.Append(seo.IsPersisted ? "S" : " ");
                bool hascertificate = seo.HasAttribute((int)KeyAttribute.Certificate);
                built.Append(hascertificate ? "C" : " ");

                built.Append(" - ");

                if (seo.Labels.Any())
                {
                    built.Append(" labels(");
                    built.Append(seo.Labels.ToSeparatorList());
                    built.Append(")");
                }
                if (seo.Qualifiers.Any())
                {
                    built.Append(" qualifiers(");
                    built.Append(seo.Qualifiers.ToSeparatorList());
                    built.Append(")");
                }
                built.AppendLine();
            }
            return built.ToString();
        }
    }

    public override string ToString()
    {
        // A hash code of 0x12AB34 prints as "TypeName(0012AB34)".
        return GetType().Name + "(" + GetHashCode().ToString("X8") + ")";
    }

    public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
    protected virtual void Dispose(bool disposing) { }

    // IServiceProvider
    public virtual object GetService(Type stype)
    {
        // Returns this store for any type it can be assigned to, its class or any implemented
        // interface, which is how callers reach the initialization interfaces; otherwise null.
        return stype.IsAssignableFrom(GetType()) ? this : null;
    }

    // IKeyStore
    public byte[] Instance { get; set; }
    protected internal object SyncRoot => _lockobj;
    // IKeyStoreInitializeLabel
    public string Label { get; private set; }
    // IKeyStoreInitializeProtection
    public ISecurityProtocolInitialization PrivacyProtection => _privacyprotection;

    // IKeyStoreInitializeCatalog
    public void UseCatalog(ICatalog catalog)
    {
        // The lock is held during the whole load; Catalog is set before LoadCatalog runs because
        // LoadCatalog reads the records through it.
        lock (SyncRoot)
        {
            if (Catalog != null) throw new InvalidOperationException("E3506-02: key store is already associated with a catalog.");

            Catalog = catalog;

            LoadCatalog();
        }
    }

    /// <summary>
    /// "." does not match a line break, so "a\nb" fails while "a" and "a\n" pass; in effect only
    /// labels with an inner line break are rejected.
    /// </summary>
    protected static readonly Regex _labelvalidation = new Regex(@"^.*$");
    public void SetLabel(string label)
    {
        if (label == null || !_labelvalidation.IsMatch(label)) throw new ArgumentException("E4649-05: key-store label missing or malformed.");
        lock (SyncRoot)
        {
            // Assigning the same label again is accepted and runs OnLabelAssigned once more.
            if ((Label != null) && (label != Label)) throw new InvalidOperationException("E3273-02: cannot change the label of a key store.");
            Label = label;

            OnLabelAssigned();
        }
    }
    /// <summary>
    /// Hook for subclasses; runs under the lock after Label has been set.
    /// </summary>
    protected virtual void OnLabelAssigned()
    {
    }

    // for key store setup
    public void SetProtection(ISecurityProtocolProtection protection)
    {
        // Only protections that also implement ISecurityProtocolInitialization are passed on; null
        // fails the type test and is rejected as well.
        if (protection is ISecurityProtocolInitialization testaccept)
        {
            OnProtectionAssigning(testaccept);
        }
        else
        {
            throw new ArgumentException("E3332-24: security protection [" + protection + "] was not accepted.");
        }
    }
    /// <summary>
    /// The default keeps the protection; overrides can inspect it or throw to refuse it.
    /// </summary>
    protected virtual void OnProtectionAssigning(ISecurityProtocolInitialization protection)
    {
        _privacyprotection = protection;
    }

    // -----
    private bool LoadCatalog()
    {
        string message;

        int loaded = 0;
        int disposed = 0;
        // Each record is tried on its own: a failure is logged and collected and the loop goes on,
        // so one bad record does not stop the others.
        foreach (var entry in Catalog.Read())
        {
            try
            {
                LoadKeyObject(entry);
                loaded++;
            }
            catch (Exception e)
            {
                _loadingerrors.Add(e);
                if (ShowWarnings)
                {
                    Log.CreateWarning()
                        .WithHeader("W4089-10: key-store [" + this + "] failed to load catalog record " + Common.DigestFormatter.To20String(entry.KeyID) + " (ignored):")
                        .WithFormattedData(entry)
                        .WithExceptionData(e)
                        .Submit();
                }
                disposed++;
            }
        }
        if (0 < disposed)
        {
            // With 10 records of which 2 fail, this reads "loaded 8 record(s) with 2 error(s)".
            message = "E5254-21: key-store " + Label.Quote() + " loaded " + loaded + " record(s) with " + disposed + " error(s) from catalog [" + Catalog + "].";
            Trace(ShowWarnings, LogSeverity.Warning, message, _loadingerrors.Select(e => e.ToSummaryString()).ToArray());
            if (!IgnoreLoadingErrors)
            {
                // Records that loaded are already merged into the store when this throws.
                throw new QUASADEX.Exceptions.KeyStoreOpenException(message, _loadingerrors.CombineToOne());
            }
        }
        else
        {
            Trace("M5254-22: keystore " + Label.Quote() + " loaded " + loaded + " record(s) from catalog [" + Catalog + "].");
        }
        return disposed == 0;
    }

    // -----
    // IKeyStoreService
    public KeyObject GetKeyObjectByLabel(string label)
    {
        // Callers must hold the lock, for example inside a MethodContext.
        ValidateLockAcquired();
        // Returns null for an unknown label.
        _labels.TryGetValue(label, out var existing);
        return existing;
    }
    public KeyObject GetKeyObjectByKeyIdentifier(byte[] keyid)
    {
        ValidateLockAcquired();
        _keys.TryGetValue(keyid, out var existing);
        return existing;
    }
    public void SetKeyLabel(KeyObject seo, string label)
    {
        ValidateLockAcquired();
        if (!_labelvalidation.IsMatch(label)) throw new ArgumentException("malformed key label.");
    }
    // -----
    public void QueueCatalogUpdate(KeyObject seo)
    {
        ValidateLockAcquired();
        Trace("R3316-11: enqueue update [" + seo + "] ...");
        // Called from KeyObject.SetPersistState when a key enters a queue state.
        _updatequeue.Add(seo);
    }
    public void ConcludeMethod()
    {
        ValidateLockAcquired();
        // MethodContext.Dispose calls this before it releases the lock, so queued changes reach
        // the catalog while the store is still locked.
        _updatequeue.Apply(Catalog);
    }

    // -----
    // public key-store API
    public virtual KeyInfo[] GetKeyInfos()
    {
        List<KeyInfo> list = new List<KeyInfo>();
        using (new MethodContext(this))
        {
            foreach (var entry in _keys.Keys)
            {
                // A snapshot taken under the lock; each KeyInfo carries the key converted through
                // KeyObject's implicit operator.
                list.Add(ConvertToInfo(entry));
            }
        }
        return list.ToArray();
    }

    public virtual KeyInfo GetKeyInfo(Key key)
    {
        using (new MethodContext(this))
        {
            // A key the store does not yet hold is imported and merged as a side effect of this
            // query.
            return ConvertToInfo(MImportKey(key));
        }
    }

    public virtual Key[] GetKeysWithAttribute(KeyAttribute attr)
    {
        var list = new List<Key>();
        using (new MethodContext(this))
        {
            foreach (var k in _keys.Keys
                .Where(e => e.HasAttribute((int)attr)))
            {
                // Each match is converted to a Key through KeyObject's implicit operator, which
                // calls GetKey.
                list.Add(k);
            }
        }
        var result = list.ToArray();
        return result;
    }

    private KeyInfo ConvertToInfo(KeyObject seo)
    {
        KeyInfo info = new KeyInfo();
        info.Key = seo;
        info.Labels = seo.Labels.ToArray();
        info.IsTrusted = seo.IsTrusted;
        info.IsPersisted = seo.IsPersisted;
        // A key counts as shared when it has a non-empty SharedSecret attribute.
        info.IsShared = seo.HasAttribute((int)KeyAttribute.SharedSecret);
        return info;
    }

    // this aquires and returns the instance based on its key identifier
    //     if instance is not yet available .. it will be created
    protected KeyObject MergeKeyObject(KeyObject seo)
    {
        // The returned object, which may be one the store already held for that id, is the one
        // callers must continue with.
        return _keys.Add(seo);
    }
    protected void DeleteKeyObject(byte[] keyid)
    {
        if (_keys.TryGetValue(keyid, out var existing))
        {
            // Only queues the catalog removal; the object stays in the store until
            // CatalogCompleted runs.
            existing.Delete();
        }
    }

    protected virtual KeyObject LoadKeyObject(CatalogKeyRecord record)
    {
        KeyObject seo;
        // A record with private key data is parsed from it alone; the public data is used only
        // when no private data exists.
        if (record.PrivateKey != null)
        {
            seo = OImportKey(new GenericPrivateKey(), record.PrivateKey);
        }
        else
        {
            seo = OImportKey(new GenericPublicKey(), record.PublicKey);
        }

        // remove existing label instances from other key object instances
        foreach (var e in record.Labels)
        {
            // A label found under a different key id is taken out of the map, so the label from
            // the record being loaded wins.
            if (_labels.TryGetValue(e, out var existing))
            {
                if (!new ByteArrayComparer().Equals(existing.KeyID, record.KeyID))
                {
                    // remove as label failure fallback
                    Log.Warning("E2158-26: key store label " + e.Quote() + " is already assigned to another key, removing that one.");

                    _labels.Remove(e);
                }
            }
        }
        // The id derived from the parsed key must equal the stored id; otherwise the record is
        // rejected and LoadCatalog counts it as an error.
        if (!new ByteArrayComparer().Equals(seo.KeyID, record.KeyID))
        {
            throw new KeyStoreFormatException("E2158-27: key store record key identifier mismatch.", null);
        }
        // From here on, qualifiers, attributes and labels are added to the object the store keeps,
        // which may already have existed.
        seo = MergeKeyObject(seo);
        foreach (var e in record.Qualifiers)
        {
            seo.AddQualifier(e);
        }

        foreach (var e in record.Attributes)
        {
            seo.SetAttribute(e.Kind, e.Value);
        }
        foreach (var e in record.Labels)
        {
            seo.AddLabel(e);
        }

        // Marked persisted last, after all replayed edits.
        seo.IsPersisted = true;
        return seo;
    }

    // merge a key object from external key data (parsed using the key-store)
    public KeyObject MImportKey(Key key)
    {
        if (key == null) throw new ArgumentException("E2958-01: key store key argument required.");
        // A known key id returns the held object without parsing; otherwise the raw data is parsed
        // with kind 0.
        if (!_keys.TryGetValue(key.ID, out var keyobject))
        {
            // import the key object
            keyobject = MergeKeyObject(OImportKey(0, key.RawData));
        }
        return keyobject;
    }

    // deserialize a key object from external representation with an explicit given key-kind
    public KeyObject MImportKey(object kind, byte[] rawdata)
    {
        // Always parses, then merges by key id.
        return MergeKeyObject(OImportKey(kind, rawdata));
    }

    protected abstract KeyObject OImportKey(object what, byte[] rawdata);

    // actual discard, remove all references
    internal void MDiscard(KeyObject seo)
    {
        // Removes the object from the id collection and each of its labels from the label map.
        _keys.Remove(seo);
        foreach (var label in seo.Labels)
        {
            _labels.Remove(label);
        }
    }
    internal void MCapture(KeyObject seo)
    {
        _keys.Add(seo);
    }

    private void ValidateLockAcquired()
    {
        // Monitor.IsEntered is true only when the calling thread holds the lock.
        if (!Monitor.IsEntered(SyncRoot)) throw new InvalidOperationException("E3561-05: key-store lock required.");
    }
    // -----
    // key-store call interface

    // confirm if label is being used by another key object
    public bool IsLabelInUse(string label, KeyObject self)
    {
        ValidateLockAcquired();

        // If "backup" is mapped to an object with the same key id as self, this returns false, so
        // the owner may add it again.
        if (_labels.TryGetValue(label, out var existing))
        {
            return !new ByteArrayComparer().Equals(existing.KeyID, self.KeyID);
        }
        else
        {
            return false;
        }
    }
    public void LabelUpdate(KeyObject seo, string label)
    {
        ValidateLockAcquired();
        // Dictionary.Add throws if the label is already mapped.
        _labels.Add(label, seo);
    }
    public void ImportCatalogRecords(IEnumerable<CatalogKeyRecord> records)
    {
        // All records load under one context; an exception stops at that record, and the queued
        // updates of earlier ones are still applied when the context is disposed.
        using (new MethodContext(this))
        {
            foreach (var record in records)
            {
                LoadKeyObject(record);
            }
        }
    }
}
}
