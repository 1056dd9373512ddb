/*
 * Tracks principals per key and per trusted name for an execution target and answers lookups by
 * qualifier. Registration goes through key entries obtained from GetKeyEntry: a handle or
 * certificate is attached to its key entry, which can be waited on until ready and then yields the
 * shared principal. SetEntryName files key entries under names in IdentityNameDictionary. When
 * adding, it also maps the name's qualifier digests to the name entry in _qmap, which
 * Query(qualifier) searches. Lock guards the group and digest maps, while the name dictionary and
 * name entries use their own locks.
 */
using Common;
using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Security;
using QUASADEX.Converter;
using static QUASADEX.Converter.CommonConverters;
using QUASADEX.Diagnostics;
using QUASADEX.Extensions;
using QUASADEX.Identity.Groups;
using QUASADEX.Identity.Operations;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;
using QUASADEX.Security;
using QUASADEX.Security.Authentication;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Information;
using QUASADEX.StereoTypes.Mail;
using QUASADEX.Storage;
using QUASADEX.Trust;
using QUASADEX.Trust.Statements;
using Security.Protection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QUASADEX.Identity.Abstract;
using QUASADEX.Identity.Implementation.Manager;
using Security;

namespace QUASADEX.Identity.Manager
{
    /// <summary>
    /// Identity Manager Service
    /// </summary>
    internal class IdentityManager : IdentityManager0Z
    {
        /// <summary>
        /// Both converters are fetched from ObjectFactory on every access.
        /// </summary>
        protected IIdentityConverter IdentityConverter => ObjectFactory.GetService<IIdentityConverter>();
        protected ISecurityConverter SecurityConverter => ObjectFactory.GetService<ISecurityConverter>();

        public IdentityManager(IExecutionTarget et) : base(et)
        {
            _map = new IdentityNameDictionary(this);
            // Byte-array keys are compared by content through ByteArrayComparer, so equal digests
            // held in separate arrays find the same entry.
            _qmap = new Dictionary<byte[], IIdentityEntry>(new ByteArrayComparer());
            _temporarykeystore = new Lazy<IKeyStoreHandle>(CreateAnonymousKeyStore);
            _builtingroups = new Dictionary<string, Interfaces.IGroupHandle>();
        }
        public override StereoType GetKind() => new IdentityManagerStereoType();
        /// <summary>
        /// Creates each built-in group handle once per name under Lock and returns that same handle
        /// afterwards. Names are matched case-sensitively.
        /// </summary>
        public override IGroupHandle GetBuiltInGroup(string name)
        {
            IGroupHandle result;
            lock (Lock)
            {
                if (!_builtingroups.TryGetValue(name, out result))
                {
                    result = new BuiltInGroupHandle(Target, name);
                    _builtingroups.Add(name, result);
                }
            }
            return result;
        }
        public override IPrincipalHandle Register(IPrincipalHandle handle, bool wait)
        {
            // A closed handle is returned as given, without registration. Otherwise the result is
            // the key entry's principal, which can be a handle registered earlier for the same key
            // rather than the argument.
            if (!handle.IsClosed)
            {
                var kentry = GetKeyEntry(handle.KeyID, true);
                kentry.RegisterHandle(handle);
                if (wait) kentry.Wait();
                return kentry.Principal;
            }
            return handle;
        }
        public override IPrincipalHandle Register(IExecutionContext ec, IKeyStoreHandle store, ICertificate cert)
        {
            // The key store is resolved before validation, so the certificate is checked against
            // the store that is actually used.
            store = GetKeyStoreFromContext(ec, store);
            cert.Validate(new CertificateValidationContext(ec, store));

            IPrincipalHandle principal;

            IdentityKeyEntry kentry = GetKeyEntry(cert.KeyID, true);
            // Loading is passed as a callback, so the key entry decides when to build the
            // principal. Wait blocks until the entry is ready before Principal is read.
            kentry.RegisterCertificate(store, cert, () => LoadFromCertificate(store, cert));
            kentry.Wait();
            principal = kentry.Principal;

            return principal;
        }

        public override IEnumerable<IPrincipalHandle> Query(IQualifier qualifier, int maxcount = 1)
        {
            // Digests come from converting the qualifier. Every hit on the digest map counts, even
            // when it repeats an entry already found.
            var search = CommonConverters.QualifierConverter.ConvertToDigestCollection(null, qualifier);
            var entries = new HashSet<IIdentityEntry>();
            int count = 0;
            foreach (var digest in search.Digests)
            {
                lock (Lock)
                {
                    if (_qmap.TryGetValue(digest, out var entry))
                    {
                        entries.Add(entry);
                        count++;
                    }
                }
                // With the default maxcount of 1 the search stops at the first hit. Every handle
                // of each matched entry is still yielded, so more than maxcount principals can
                // come back. Nothing runs until the caller enumerates.
                if (count >= maxcount) break;
            }

            foreach (var entry in entries)
            {
                foreach (var principal in entry.GetHandles()) yield return principal;
            }
        }
        public override IEnumerable<IPrincipalHandle> Query(Func<IPrincipalHandle, bool> filter = null)
        {
            // A null filter yields every principal in Keys.
            foreach (var principal in Keys)
            {
                if (filter != null)
                {
                    if (!filter(principal)) continue;
                }
                yield return principal;
            }
        }
        /// <summary>
        /// Sets the identity trust.
        /// </summary>
        /// <param name="ec">  .</param>
        /// <param name="argument">The argument.</param>
        /// <param name="intents">modes.</param>
        public void SetKeyTrust(IExecutionContext ec, object argument, IEnumerable<Intent> intents, object evidence)
        {
            var keyids = SecurityConverter.ConvertToKeyIdentifierCollection(ec, argument);
            // One explicit statement is made per intent and key pair, all in one collection; 2
            // intents and 3 keys give 6 statements. Each key entry receives the whole collection,
            // which is then added to Trust.
            var ts = new TrustCollectionStatement(intents.SelectMany(i => keyids.Select(k => new ExplicitTrustStatement(i, k, evidence: evidence))));
            foreach (var k in keyids)
            {
                var kentry = GetKeyEntry(k.ID, true);
                kentry.SetExplicitTrust(ts);
            }
            Trust.Add(ts);
        }
        /// <summary>
        /// Maps the principal.
        /// </summary>
        /// <param name="argument">The argument.</param>
        /// <returns>IPrincipalHandle.</returns>
        /// <exception cref="System.ArgumentException"></exception>

        public IPrincipalHandle MapPrincipal(object argument)
        {
            // Only principal handles are wrapped; any other argument throws.
            if (argument is IPrincipalHandle handle)
            {
                return new MappedPrincipalHandle(Target, handle);
            }
            throw new ArgumentException($"E2672-10: identity manager map principal argument [{argument}] was not accepted.");
        }

        public override void SetEntryName(string name, IdentityKeyEntry kentry, bool add)
        {
            if (add)
            {
                // Adding files the key entry under the name, then maps that name's qualifier
                // digests to the name entry so qualifier queries can find it.
                var namentry = _map.Add(name, kentry);
                AddQualifierEntry(name, namentry);
            }
            else
            {
                _map.Remove(name, kentry);
            }
        }

        public override void TriggerNotification(IIdentityEntry kentry, NotificationStereoType notifykind)
        {
            Trace($"notification trigger [{kentry}] ...");
            Target.SendNotification(this, notifykind, kentry.Principal);
        }

        public override void AddQualifierEntry(string name, IIdentityEntry entry)
        {
            // Builds a principal certificate keyword for the single name and converts it to
            // digests. Each digest is pointed at the entry, replacing any earlier mapping, so the
            // last entry registered for a digest wins.
            var qualifier = CommonConverters.QualifierFactory.CreatePrincipalCertificateKeyword(new string[] { name });
            var digestcollection = CommonConverters.QualifierConverter.ConvertToDigestCollection(null, qualifier);
            lock (Lock)
            {
                foreach (var digest in digestcollection.Digests)
                {
                    _qmap[digest] = entry;
                    Trace($"qualifier map: {name} ({DigestFormatter.To20String(digest)}) -> {entry}");

                }
            }
        }
        public override object GetService(Type stype)
        {

            // Returns this manager when the requested type is one of its own types or base types.
            // Returns the trust collection when the requested type is ITrustCollection or one of
            // its base types, and null otherwise.
            if (stype.IsAssignableFrom(GetType())) return this;
            else if (stype.IsAssignableFrom(typeof(ITrustCollection))) return Trust;
            return null;
        }

        private IPrincipalHandle LoadFromCertificate(IKeyStoreHandle store, ICertificate cert)
        {
            Trace($"loading certificate [{cert}] name {cert.QualifiedName} ...");
            IPrincipalHandle principal;

            // The context exists only to create and refresh the principal and is disposed
            // afterwards.
            using (var ec = Target.CreateContext())
            {
                var factory = new IdentityFactory(ec);
                principal = factory.CreatePrincipalHandle(store, cert);
                principal.Refresh();
            }
            return principal;
        }
        private IKeyStoreHandle GetKeyStoreFromContext(IExecutionContext ec, IKeyStoreHandle keystore)
        {
            // An explicit store is used as given. Otherwise the acting principal's key store is
            // used, or the shared temporary store when there is no acting principal.
            if (keystore == null)
            {
                var actor = ec.GetActingPrincipal();
                if (actor == null)
                {
                    keystore = TemporaryKeyStore;
                }
                else
                {
                    keystore = actor.KeyStore;
                }
            }
            return keystore;
        }

        private IKeyStoreHandle CreateAnonymousKeyStore()
        {
            // Runs once, through the Lazy field, the first time the temporary store is needed.
            var cmd = new KeyStoreOpenCommand { Qualifier = new TemporaryKeyStoreSpecifier(), Name = "$common" };
            var ks = Target.ExecuteExtract<IKeyStoreHandle>(cmd);
            return ks;
        }

        protected IKeyStoreHandle TemporaryKeyStore => _temporarykeystore.Value;
        private readonly Dictionary<byte[], IIdentityEntry> _qmap;
        private readonly IdentityNameDictionary _map;
        private readonly Lazy<IKeyStoreHandle> _temporarykeystore;
        private readonly Dictionary<string,IGroupHandle> _builtingroups;
    }

    /// <summary>
    /// Maps names to name entries. Remove drops a name once its last key entry is gone.
    /// </summary>
    internal class IdentityNameDictionary
    {

        public IdentityNameDictionary(IIdentityManagerToEntry parent)
        {
            Parent = parent ?? throw new ArgumentNullException();
            _dict = new Dictionary<string, IdentityNameEntry>();
        }
        public IdentityNameEntry Add(IPrincipalHandle handle)
        {
            // Untrusted names return null. Trusted qualified names are lowercased before lookup,
            // so names differing only in case share an entry.
            if (!handle.IsTrustedName) return null;
            var sname = handle.QualifiedName.ToLower();
            if (!_dict.TryGetValue(sname, out var entry))
            {
                entry = new IdentityNameEntry(Parent, sname);
                _dict.Add(sname, entry);
            }
            return entry;
        }
        public void Remove(string name, IdentityKeyEntry kentry)
        {
            lock (_syncroot)
            {
                // Looks the name up without creating it, so removing from an unknown name does
                // nothing.
                var nentry = GetEntry(name, false);
                if (nentry != null)
                {
                    nentry.Remove(kentry);
                    if (nentry.IsEmpty)
                    {
                        _dict.Remove(name);
                    }
                }
            }
        }
        public IdentityNameEntry Add(string name, IdentityKeyEntry kentry)
        {
            IdentityNameEntry nameentry;
            lock (_syncroot)
            {
                nameentry = GetEntry(name, true);
                nameentry.AddEntry(kentry);
            }
            return nameentry;
        }
        /// <summary>
        /// Callers hold _syncroot. With create false, a missing name returns null.
        /// </summary>
        private IdentityNameEntry GetEntry(string name, bool create)
        {
            if (!_dict.TryGetValue(name, out var entry))
            {
                if (create)
                {
                    entry = new IdentityNameEntry(Parent, name);
                    _dict.Add(name, entry);
                }
            }
            return entry;
        }
        private IIdentityManagerToEntry Parent { get; }
        private readonly object _syncroot = new object();
        private readonly Dictionary<string, IdentityNameEntry> _dict;
    }
    /// <summary>
    /// Maps a qualified name (currently resolved with reference to prinicipals)
    /// </summary>
    ///
    internal class IdentityNameEntry : IdentityEntry
    {
        public IdentityNameEntry(IIdentityManagerToEntry parent, string trustedname) : base(parent)
        {
            TrustedName = trustedname;
        }
        public string TrustedName { get; private set; }
        public void AddEntry(IdentityKeyEntry kentry)
        {
            lock (_syncroot)
            {
                _entries.Add(kentry);
            }
        }
        public void Remove(IdentityKeyEntry kentry)
        {
            lock (_syncroot)
            {
                _entries.Remove(kentry);
            }
        }
        /// <summary>
        /// Copies the key entries under the lock, then expands their handles outside it, lazily as
        /// the caller enumerates.
        /// </summary>
        public override IEnumerable<IPrincipalHandle> GetHandles()
        {
            IEnumerable<IdentityKeyEntry> list;
            lock (_syncroot)
            {
                list = _entries.ToList();
            }
            var seq = list.SelectMany(e => e.GetHandles());
            return seq;
        }
        /// <summary>
        /// Determines if the information list is empty
        /// </summary>
        /// <value><c>true</c> if the informtion list is empty (<c>false</c> otherwise</value>
        public bool IsEmpty => !_entries.Any();
        /// <summary>
        /// A name entry is always ready and has no single principal of its own.
        /// </summary>
        protected override bool IsReady => true;
        public override IPrincipalHandle Principal => null;

        private readonly object _syncroot = new object();
        private readonly HashSet<IdentityKeyEntry> _entries = new HashSet<IdentityKeyEntry>();
    }




}
