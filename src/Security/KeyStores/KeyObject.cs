/*
 * Models one key held by a key store, with its labels, store-specific qualifiers and numbered byte
 * attributes, and tracks its catalog persistence through a replaceable state object. Every state
 * change goes through SetPersistState, which, depending on the new state, asks the owning KeyStore
 * to queue a catalog write, drop the key, or register it. Edits to labels, qualifiers and
 * attributes first pass ValidateCanPersist and then SetModified, which turns a key in a
 * KeyAvailableState into a pending catalog insert and accepts silent changes while a loading state
 * is active. GetRecord flattens the object into a CatalogKeyRecord, and the store calls
 * CatalogCompleted once the queued catalog write has been applied.
 */
namespace Security.KeyStores
{
using Security.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Security.Exceptions;
using Security.Interfaces.KeyStores;
using Security.Interfaces.Catalogs;
using Common.Data;
using Common;
using Security.Diagnostics;
using Security.KeyStores.States;

// --------------------------------------
// abstraction: key-store key objects [KeyObject]
// implementation: key-object abstraction
// --------------------------------------

public abstract class KeyObject
{
    /// <summary>
    /// Sorted and free of duplicates; Labels hands out this set itself, and the store keeps its own
    /// label-to-object map in step through AddLabel and MDiscard.
    /// </summary>
    protected readonly SortedSet<string> _labels;
    protected readonly SortedSet<string> _qualifiers;
    /// <summary>
    /// Attribute id to value; SetAttribute never stores an empty value, it removes the entry
    /// instead, so HasAttribute means a non-empty value exists.
    /// </summary>
    protected readonly SortedList<int, byte[]> _attributes;
    /// <summary>
    /// Starts Undetermined and can be fixed to one value only, through SetExportAllowed.
    /// </summary>
    KeyExportPermission _export; // none | allowed | not allowed

    /// <summary>
    /// Replaced only through SetPersistState, so the store is notified of every change.
    /// </summary>
    KeyPersistState _persist;
    byte[] _keyid;

    // -----
    public KeyObject(KeyStore store)
    {
        // Every later state change calls back into this store, so a null store is rejected here.
        Store = store ?? throw new ArgumentNullException();
        // Assigned directly rather than through SetPersistState, so the store hears nothing about
        // this object until KeyID is set.
        _persist = new KeyInitialState();
        _labels = new SortedSet<string>();
        _qualifiers = new SortedSet<string>();
        _attributes = new SortedList<int, byte[]>();
        _export = KeyExportPermission.Undetermined;
    }

    // -----
    [Conditional("VERBOSE")]
    protected void Trace(string message)
    {
        // Because of Conditional("VERBOSE"), calls to this method are removed, with their
        // arguments, from code compiled without that symbol.
        Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).Submit();
    }

    // -----
    public abstract bool HasPrivate { get; }

    // -----
    public override string ToString()
    {
        // With a persisted key that has a private part, the result looks like "TypeName(<base32
        // id> $ P KeyPersisted)"; a null KeyID leaves the id empty, because the null-conditional
        // call skips ToBase32.
        var built = new StringBuilder();
        built.Append(GetType().Name);
        built.Append("(");
        built.Append(KeyID?.ToBase32());

        if (HasPrivate)
            built.Append(" $");
        if (IsPersisted)
            built.Append(" P");
        if (IsTemporary)
            built.Append(" T");
        built.Append(" ");
        built.Append(PersistState);
        built.Append(")");
        return built.ToString();
    }
    public abstract Key GetKey();

    /// <summary>
    /// A key with a private part is exported only through ExportPrivate and a public-only key only
    /// through ExportPublic, so a record carries one of the two; attributes come out as Kind/Value
    /// pairs in ascending id order.
    /// </summary>
    public CatalogKeyRecord GetRecord()
    {
        var record = new CatalogKeyRecord();
        record.KeyID = KeyID;
        if (HasPrivate)
        {
            record.PrivateKey = ExportPrivate();
        }
        else
        {
            record.PublicKey = ExportPublic();
        }

        record.Labels = _labels.ToArray();
        record.Qualifiers = _qualifiers.ToArray();
        record.Attributes = _attributes
            .Select(e => new CatalogAttribute() { Kind = e.Key, Value = e.Value })
            .ToArray();

        return record;
    }

    // encode the key to external representation
    protected abstract byte[] ExportPublic();
    // export the full key, when possible only the partial public key is returned
    protected abstract byte[] ExportPrivate();

    public abstract void Merge(KeyObject oseo);

    /// <summary>
    /// Each conversion calls GetKey or GetRecord again, so a CatalogKeyRecord built this way is a
    /// fresh export every time.
    /// </summary>
    public static implicit operator Key(KeyObject seo) { return seo.GetKey(); }
    public static implicit operator CatalogKeyRecord(KeyObject seo) { return seo.GetRecord(); }

    // -----
    protected KeyStore Store { get; }
    /// <summary>
    /// Write-once: a second assignment throws, even with the same bytes.
    /// </summary>
    public byte[] KeyID
    {
        get { return _keyid; }
        protected set
        {
            if (_keyid != null) throw new InvalidOperationException("E3318-12: key identifier was already set.");

            // Assigning the id in the initial state moves the key to KeyNotPersisted, and
            // SetPersistState then tells the store about it.
            if (_persist is Security.KeyStores.States.KeyInitialState)
            {
                _keyid = value;
                SetPersistState(new KeyNotPersisted());
            }
            else if (_persist is IKeyStateLoading)
            {
                // While loading, the id is stored without a state change, so the loading state is
                // kept.
                _keyid = value;
            }
            else
            {
                throw new InvalidOperationException("E3318-13: key-identifier could not be assigned in state [" + _persist + "].");
            }
        }
    }

    // -----
    public bool IsPersisted
    {
        // Setting true does not make this getter true at once: the key waits in
        // KeyInsertIntoCatalog until CatalogCompleted moves it to KeyPersisted.
        get { return _persist is KeyPersisted; }
        set
        {
            // Assignments during loading are ignored; otherwise only a real change of value starts
            // a catalog insert or delete.
            if (PersistState is IKeyStateLoading)
            {
            }
            else if (IsPersisted != value)
            {
                if (value)
                {
                    ValidateCanPersist();
                    SetPersistState(new KeyInsertIntoCatalog());
                }
                else
                {
                    SetPersistState(new KeyDeleteFromCatalog());
                }
            }
        }
    }

    /// <summary>
    /// Any assignment, true or false, moves a KeyNotPersisted key to KeyTemporary; in every other
    /// state it throws.
    /// </summary>
    public bool IsTemporary
    {
        get { return _persist is KeyTemporary; }
        set
        {
            // once temporary, always temporary
            if (_persist is KeyNotPersisted) SetPersistState(new KeyTemporary());
            else throw new InvalidOperationException("key is cannot be temporary.");
        }
    }

    // distinct qualifiers overlapping concepts, here always displayed as one
    public bool IsTrusted
    {
        // Either qualifier counts, but the setter only adds or removes "trustedkey", so a key
        // holding only "trustedroot" still reads as trusted after being set to false.
        get { return _qualifiers.Contains("trustedkey") || _qualifiers.Contains("trustedroot"); }
        set
        {
            ValidateCanPersist();
            if (value)
            {
                if (_qualifiers.Add("trustedkey")) SetModified();
            }
            else
            {
                if (_qualifiers.Remove("trustedkey")) SetModified();
            }
        }
    }

    public KeyPersistState PersistState { get => _persist; }
    public IEnumerable<string> Labels { get => _labels; }

    public IEnumerable<string> Qualifiers { get => _qualifiers; }

    public virtual bool HasLabel(string label) => _labels.Contains(label);

    /// <summary>
    /// The label is trimmed and normalized before the checks, so "  work " and "work" count as the
    /// same label; re-adding a label this key already has changes nothing, because the set's Add
    /// returns false. The store lock must be held, since IsLabelInUse and LabelUpdate verify it.
    /// </summary>
    public virtual void AddLabel(string label)
    {
        ValidateCanPersist();
        ValidateKeyLabel(ref label);
        if (Store.IsLabelInUse(label, this)) throw new KeyStoreDuplicateLabelException("E2360-05: key label is already used.");
        if (_labels.Add(label))
        {
            // The store's map is updated before SetModified, so the label is already reserved when
            // the change is queued.
            Store.LabelUpdate(this, label);
            SetModified();
        }
    }

    // store specific qualifiers
    public void AddQualifier(string qualifier)
    {
        ValidateCanPersist();
        // A qualifier already present leaves the state untouched.
        if (_qualifiers.Add(qualifier)) SetModified();
    }
    /// <summary>
    /// Like AddQualifier, a removal marks the key as modified, so the change is queued for
    /// the catalog.
    /// </summary>
    public bool RemoveQualifier(string qualifier)
    {
        ValidateCanPersist();
        var removed = _qualifiers.Remove(qualifier);
        if (removed) SetModified();
        return removed;
    }

    // additional dynamic storage attributes
    public byte[] GetAttribute(int id)
    {
        // Returns null when the id has no entry.
        _attributes.TryGetValue(id, out var result);
        return result;
    }
    public void SetAttribute(int id, byte[] value)
    {
        ValidateCanPersist();
        // Null is treated as an empty value, which means "remove this attribute".
        value = value ?? new byte[0];

        if (_attributes.TryGetValue(id, out var existing))
        {
            // Writing the same bytes again returns early, so no catalog update is queued.
            if (new ByteArrayComparer().Equals(value, existing)) return;
        }
        // SetAttribute(5, null) when id 5 is absent skips the comparison, removes nothing, and
        // still reaches SetModified below.
        if (value.Length != 0)
        {
            _attributes[id] = value;
        }
        else
        {
            _attributes.Remove(id);
        }
        SetModified();
    }
    public bool HasAttribute(int attr)
    {
         return _attributes.ContainsKey(attr);
    }

    protected virtual void ValidateCanPersist()
    {
        // Every mutator runs this first, so once export is NotAllowed the key's labels,
        // qualifiers, attributes and trust cannot change.
        if (_export == KeyExportPermission.NotAllowed) throw new Exception("E2629-15: key export not allowed.");
    }
    // for provate key export
    protected void SetExportAllowed(KeyExportPermission allowexport)
    {
        // Repeating the value already fixed is accepted; a different value after the first
        // decision throws.
        if (_export == KeyExportPermission.Undetermined)
        {
            _export = allowexport;
        }
        else if (_export != allowexport)
        {
            throw new KeyStorePermissionException("key export permission change denied.");
        }
    }

    protected void ValidateKeyLabel(ref string label)
    {
         // Trim happens before Normalize, which uses Unicode Form C; a null label fails on Trim,
         // and any label containing ";", "<" or ">" is rejected afterwards.
         label = label.Trim();
         label = label.Normalize();
         if (new Regex(";|<|>").IsMatch(label))
         {
             throw new KeyStoreLabelException("E2360-04: key store label was not accepted.");
         }
    }

    // -----
    // called from the store object in synchronized context ...
    internal void CatalogCompleted()
    {
        // The store calls this after applying the queued catalog write: a pending insert becomes
        // KeyPersisted, a pending delete becomes KeyDeleted, which removes the key from the store;
        // other states are left as they are.
        if (_persist is KeyInsertIntoCatalog)
        {
            SetPersistState(new KeyPersisted());
        }
        else if (_persist is KeyDeleteFromCatalog)
        {
            SetPersistState(new KeyDeleted());
        }
    }

    // -----
    // non persist key object states: initial, temporary, deleted
    // persist states: wanted/changed, final

    // changes the state of the key-objects
    protected void SetPersistState(KeyPersistState snew)
    {
        var persistold = _persist;
        // The new state is assigned before the store is called, so the store already sees it when
        // it queues, discards or captures the object.
        _persist = snew;

        // Queue states go to the catalog queue, loading states cause no store call, KeyDeleted
        // drops all store references, and every other state registers the object with the store.
        if (_persist is IKeyStateQueueToCatalog)
        {
            Store.QueueCatalogUpdate(this);
        }
        // update shared key-store states
        else if (_persist is IKeyStateLoading)
        {
        }
        else if (snew is KeyDeleted)
        {
            // remove all references from the key-store
            Store.MDiscard(this);
        }
        else
        {
            // add non-persist key-objects also to the compound key-store
            Store.MCapture(this);
        }
    }

    /// <summary>
    /// The catalog removal is requested from any state; the object leaves the store only once
    /// CatalogCompleted reaches KeyDeleted.
    /// </summary>
    public void Delete()
    {
        SetPersistState(new KeyDeleteFromCatalog());
    }

    /// <summary>
    /// Throws for states that are neither available nor loading, so a new or temporary key cannot
    /// take edits through this path.
    /// </summary>
    private void SetModified()
    {
        if (PersistState is KeyAvailableState)
        {
            SetPersistState(new KeyInsertIntoCatalog());
        }
        else if (PersistState is IKeyStateLoading)
        {
        }
        else throw new InvalidOperationException("E3315-07: security [KeyObject] cannot be modified in state [" + PersistState.GetType().Name + "].");
    }
}

/// <summary>
/// ToString returns the concrete state's type name, which shows up in KeyObject.ToString and in
/// error messages.
/// </summary>
public abstract class KeyPersistState
{
    public override string ToString()
    {
        return GetType().Name;
    }
}
}
