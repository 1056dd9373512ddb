/*
 * Maps logical network addresses to shared entries and keeps per-destination routes. A logical
 * address is the SHA-256 of a network name's UTF-8 bytes, a 0x10 byte and the DER public key.
 * AddressManager interns one AddressEntry per 32-byte address, and Compute, Load and Register all
 * go through GetEntry, so repeated calls return the same object. LogicalEntry owns a
 * LogicalRouteCollection sorted by metric-prefixed keys, so its best route is the first available
 * one, recomputed lazily after each route or adapter change and reported to its routing table.
 * MessageClass maps message classes to type IDs read by reflection and cached.
 */
using BRIVOTEC.Network.Abstract;
using Common;
using BRIVOTEC.Converters;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Security;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRIVOTEC.Network.Abstract
{
    static class ILogicalRouteExtensions
    {
        /// <summary>
        /// Example: metric 7 on adapter X gives "007:X". For metrics 0 to 999 the zero-padded text
        /// sorts in numeric order, which LogicalRouteCollection relies on. A null adapter address
        /// leaves only "007:".
        /// </summary>
        public static string GetKey(this ILogicalRoute route)
        {
            // for speed this key can be sorted lexiographically to enumerate metrics in ascending order per destination address
            return route.Metric.ToString("D3") + ":" + route.AdapterAddress?.ToString();
        }
    }
}

namespace BRIVOTEC.Network.Logical
{
    [ObjectDebugCompact]
    class AddressEntry : NetworkAddress
    {
        public override byte[] BAddress { get; }
        public override string SAddress { get; }

        private object SyncRoot { get; } = new object();
        private CubeNetPublicKeyInfo _publickey;
        private string _networkname;
        /// <summary>
        /// Certificates added since the last read of Certificate. That read takes the newest one
        /// and empties the list.
        /// </summary>
        private List<Security.Data.CubeNetCertificate> _assignedcertificates = new List<Security.Data.CubeNetCertificate>();
        /// <summary>
        /// Rebuilt on every add so the next read of Certificate runs ValidateCertificate again.
        /// Until then, Lazy caches the computed value.
        /// </summary>
        private Lazy<Security.Data.CubeNetCertificate> _certificate;
        public override Security.Data.CubeNetCertificate Certificate => _certificate.Value;
        public override string NetworkName => _networkname;
        public override CubeNetPublicKeyInfo PublicKey => _publickey;

        public AddressEntry(byte[] lna)
        {
            BAddress = lna ?? throw new ArgumentNullException("lna");
            SAddress = BAddress.ToBase32();
            InvalidateCertificate();
        }
        private void InvalidateCertificate()
        {
            _certificate = new Lazy<Security.Data.CubeNetCertificate>(ValidateCertificate);
        }
        /// <summary>
        /// Returns the most recently added certificate, or null when none was queued. Clearing the
        /// list drops the older queued ones. Example: adding A and then B before a read yields B
        /// and leaves the list empty.
        /// </summary>
        private Security.Data.CubeNetCertificate ValidateCertificate()
        {
            Security.Data.CubeNetCertificate value;

            lock (SyncRoot)
            {
                value = _assignedcertificates.LastOrDefault();
                _assignedcertificates.Clear();
            }
            return value;
        }
        public override string ToString() => Converters.NetworkAddressConverter.ConvertToDebugString(this);
        /// <summary>
        /// Throws before changing anything if the trust check rejects the name and key pair. The
        /// name is always overwritten. The key is replaced only when none is set, or when a key
        /// with a private part supersedes a public-only one. A public-only key offered while a
        /// private one is held is logged and ignored, and any other pairing keeps the current key.
        /// </summary>
        public void Assign(string networkname, CubeNetPublicKeyInfo key)
        {
            if (!Logical.NetworkAddressManager.ValidateNetworkAddressTrust(this, key, networkname))
            {
                throw new ApplicationException("E5259-11: network credential (" + networkname + ", " + key + ") was not accepted.");
            }
            _networkname = networkname;

            if (_publickey?.HasPrivateKey == true && !key.HasPrivateKey)
            {
                // discard (re-)assignment of the public key if the private key is already available
                Log.Create(LogSeverity.Warning)
                    .WithHeader("R5249-14: address " + ToString() + " assign key format " + key.Format + " skipped.")
                    .WithFormattedData(key)
                    .WithStackTrace()
                    .Submit();
            }
            else if (_publickey == null || (!_publickey.HasPrivateKey && key.HasPrivateKey))
            {
                _publickey = key;
            }
        }
        public void AddCertificate(Security.Data.CubeNetCertificate certificate)
        {
            // The certificate's subject also sets the name and key, and this step throws if that
            // credential is not trusted, before the certificate is queued.
            Assign(certificate.Subject.NetworkName, certificate.Subject.PublicKey);
            // The add and the invalidation run under the same lock that ValidateCertificate takes
            // to read and clear the list.
            lock (SyncRoot)
            {
                _assignedcertificates.Add(certificate);
                InvalidateCertificate();
            }
        }
    }
    /// <summary>
    /// Interns AddressEntry objects by their 32-byte address under a lock on the dictionary, so
    /// each address maps to one entry until Clear. The security provider supplies the default key,
    /// key loading and DER encoding.
    /// </summary>
    public class AddressManager : IAddressManager, IServiceProvider
    {
        /// <summary>
        /// Uses ByteArrayComparer in place of the default reference comparison that arrays get.
        /// </summary>
        private readonly Dictionary<byte[], AddressEntry> _entries;
        protected Security.ISecurityProvider Security { get; }

        public IEnumerable<NetworkAddress> Addresses => GetAddresses();

        public AddressManager(Security.ISecurityProvider security)
        {
            Security = security ?? throw new ArgumentNullException("security");
            _entries = new Dictionary<byte[], AddressEntry>(new Common.ByteArrayComparer());
        }
        private bool Verbose => ClassTrace.IsTraceEnabled(typeof(AddressManager));

        /// <summary>
        /// Returns null whatever service type is requested.
        /// </summary>
        public object GetService(Type serviceType)
        {
            return null;
        }
        public void Clear()
        {
            // NetworkAddress objects already handed out remain usable after this, but later
            // lookups create fresh entries with no name, key or certificates.
            lock (_entries)
            {
                _entries.Clear();
            }
        }
        /// <summary>
        /// With no key, the provider's default key is used. The address is derived from the name
        /// and the loaded public key, so the same pair always yields the same entry. Assign then
        /// records the pair and throws if the trust check fails.
        /// </summary>
        public NetworkAddress Compute(string networkname, object key = null)
        {
            key ??= Security.DefaultKey;

            var publickey = Security.LoadPublicKey(key);
            var lna = ComputeLNA(networkname, publickey);
            var entry = GetEntry(lna);
            entry.Assign(networkname, publickey);
            if (Verbose)
            {
                Log.Create(LogSeverity.Debug).WithHeader("R5217-06: @" + nameof(Compute) + " " + entry?.ToString() + " from " + entry.ToDisplayString())
                    .WithStackTrace().Submit();
            }
            return entry;
        }
        /// <summary>
        /// Accepts a Base32 string or raw bytes, and the bytes must number 32 or GetEntry throws.
        /// Loading an address not seen before creates a bare entry with no name or key.
        /// </summary>
        public NetworkAddress Load(object argument)
        {
            byte[] lna;

            if (argument is string bs32encoded)
            {
                lna = Base32Encoding.GetBytes(bs32encoded);
            }
            else if (argument is byte[] ba)
            {
                lna = ba;
            }
            else if (argument != null)
            {
                throw new ArgumentException("E4049-02: address argument [" + argument + "] was not accepted.");
            }
            else
            {
                throw new ArgumentException("E4049-03: address argument required.");
            }

            var entry = GetEntry(lna);
            if (Verbose)
            {
                Log.Create(LogSeverity.Debug).WithHeader("R5217-06: @" + nameof(Load) + " " + entry + " (" + entry.ToDisplayString() + ")")
                    .WithStackTrace().Submit();
            }
            return entry;
        }
        /// <summary>
        /// Only certificates are accepted; null and every other type throw ArgumentException.
        /// </summary>
        public NetworkAddress Register(object argument) => argument switch
        {
            Security.Data.CubeNetCertificate certificate => RegisterCertificate(certificate),
            null => throw new ArgumentException("E4073-08: address manager registration argument required."),
            _ => throw new ArgumentException("E4073-07: address manager registration argument [" + argument + "] was not accepted."),
        };
        /// <summary>
        /// Example: name "n" gives its UTF-8 bytes, then 0x10, then the DER bytes. The SHA-256 of
        /// that sequence is always 32 bytes, which is the length GetEntry demands.
        /// </summary>
        private byte[] ComputeLNA(string networkname, object key = null)
        {
            var b64key = Security.Encode(key, SecurityFormat.PublicDER);
            var data = networkname.ToUTF8().Concat(
                new byte[] { 0x10 },
                b64key
                );
            return data.ToSHA256();
        }
        /// <summary>
        /// Rejects any length other than 32, then finds or creates the entry inside the lock. Two
        /// threads asking for the same new address therefore share one instance.
        /// </summary>
        private AddressEntry GetEntry(byte[] lna)
        {
            if (lna.Length != 32)
            {
                throw new ArgumentException("E4048-01: logical address invalid.");
            }
            AddressEntry entry;
            lock (_entries)
            {
                if (!_entries.TryGetValue(lna, out entry))
                {
                    entry = new AddressEntry(lna);
                    _entries.Add(lna, entry);
                }
            }
            return entry;
        }
        /// <summary>
        /// Copies the values inside the lock so callers can enumerate them while other threads add
        /// entries.
        /// </summary>
        private IEnumerable<NetworkAddress> GetAddresses()
        {
            lock (_entries)
            {
                return _entries.Values.ToList();
            }
        }
        /// <summary>
        /// The address comes from the certificate's subject, so a certificate lands on the same
        /// entry that Compute returns for that name and key.
        /// </summary>
        private NetworkAddress RegisterCertificate(Security.Data.CubeNetCertificate certificate)
        {
            var subject = certificate.Subject;
            var lna = ComputeLNA(subject.NetworkName, subject.PublicKey);
            var entry = GetEntry(lna);
            entry.AddCertificate(certificate);
            return entry;
        }
    }
    /// <summary>
    /// A metric-0 route that delivers to a node on this host through the adapter's own local
    /// address.
    /// </summary>
    class LocalNodeRoute : ILocalRoute, ILogicalRouteOptions
    {
        protected INetworkAdapter Adapter { get; }
        public NetworkAddress AdapterAddress => Adapter.LocalAddress;
        public int Metric => 0;
        public INetworkNode Node { get; }
        public LocalNodeRoute(INetworkAdapter adapter, INetworkNode node)
        {
            Adapter = adapter ?? throw new ArgumentNullException("adapter");
            Node = node ?? throw new ArgumentNullException("node");
        }
        public override string ToString() => GetType().Name + "(" + Node?.ToString() + ")";
        /// <summary>
        /// Asks the node only when it implements INetworkNodeOptions; otherwise the relay is
        /// declined.
        /// </summary>
        public bool WantRelay(Message message)
        {
            var value = false;
            if (Node is INetworkNodeOptions options)
            {
                value = options.WantRelay(message);
            }
            return value;
        }
    }
    /// <summary>
    /// Per-destination record in a NetworkRoutingTable. Each accepted route change advances
    /// LastModified, moves Expires 30 seconds ahead, discards the cached best route and reports the
    /// entry to the table.
    /// </summary>
    class LogicalEntry : ILogicalDestination
    {
        protected bool ShowIO => ClassTrace.IsTraceEnabled(typeof(NetworkMessageTraceFlag));
        protected bool ShowData => false;
        protected bool ShowRoutes => ClassTrace.IsTraceEnabled(typeof(NetworkRoutingTraceFlag));

        private Lazy<ILogicalRoute> _bestroute;
        /// <summary>
        /// Computed on the first read after each invalidation, and null when no route is available.
        /// </summary>
        public ILogicalRoute BestRoute => _bestroute.Value;
        public NetworkAddress DestinationAddress { get; }
        public DateTime Expires { get; private set; }
        public bool IsAvailable => BestRoute != null;
        /// <summary>
        /// Only an entry with no available route can expire. An entry with a usable route never
        /// does, whatever Expires says.
        /// </summary>
        public bool IsExpired => !IsAvailable && Expires < DateTime.UtcNow;
        public bool IsLocalLoopback => LocalAddress == DestinationAddress;
        public DateTime LastModified { get; private set; }
        public NetworkAddress LocalAddress => Table.LocalAddress;
        /// <summary>
        /// Returns -1 when no route is available.
        /// </summary>
        public int Metric => BestRoute?.Metric ?? -1;
        protected NetworkRoutingTable Table { get; }
        public LogicalRouteCollection Routes { get; }
        public IEnumerable<ILogicalRoute> AllRoutes => Routes.Routes;

        public LogicalEntry(NetworkRoutingTable table, NetworkAddress address)
        {
            Table = table ?? throw new ArgumentNullException();
            DestinationAddress = address ?? throw new ArgumentNullException();
            LastModified = TimestampFactory.GetNextTimestamp();
            Routes = new LogicalRouteCollection(this);
            Expires = LastModified.AddSeconds(30);
            InvalidateBestRoute();
        }

        public override string ToString() => GetType().Name + "(" + DestinationAddress?.ToString() + ")";
        /// <summary>
        /// Shorthand that logs at Report severity.
        /// </summary>
        protected void Trace(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                Trace(true, LogSeverity.Report, message, data);
            }
        }
        protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            if (condition)
            {
                // The header left-aligns the entry's text in a 30-character column.
                Log.Create(severity)
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
            }
        }

        /// <summary>
        /// Returns false when the collection refuses the route, either for a duplicate key or under
        /// a routing rule. In that case the timestamps and the best route stay unchanged.
        /// </summary>
        public bool AddRoute(ILogicalRoute route)
        {
            var flag = Routes.InsertRoute(route);

            if (flag)
            {
                Trace(ShowRoutes, "R3966-05: destination " + DestinationAddress?.ToString() + " route [" + route + "] added (" + route.Metric + ")");
                SetModified();
            }
            return flag;
        }
        /// <summary>
        /// Removes by key, so any stored route with the same metric and adapter address is removed,
        /// not only this exact object.
        /// </summary>
        public bool RemoveRoute(ILogicalRoute route)
        {
            var flag = Routes.RemoveRoute(route.GetKey());

            if (flag)
            {
                Trace(ShowRoutes, "R3968-07: destination " + DestinationAddress?.ToString() + " route [" + route + "] removed.");
                SetModified();
            }
            return flag;
        }
        /// <summary>
        /// When available is true, this returns true if a stored route already uses the adapter,
        /// and it inserts nothing. When false, every route through the adapter is removed. A true
        /// result re-picks the best route and reports the entry, but unlike SetModified it leaves
        /// LastModified and Expires unchanged.
        /// </summary>
        public bool SetAdapterStatus(NetworkAddress address, bool available)
        {
            bool modified;

            if (available)
            {
                if (modified = Routes.AddAdapter(address))
                {
                    Trace(ShowRoutes, "R3968-07: A++++ (" + DestinationAddress?.ToString() + ") adapter " + address + " added.");
                }
            }
            else
            {
                if (modified = Routes.RemoveAdapter(address))
                {
                    Trace(ShowRoutes, "R3968-07: A---- (" + DestinationAddress?.ToString() + ") adapter " + address + " removed.");
                }
            }

            if (modified)
            {
                InvalidateBestRoute();
                Report();
            }
            return modified;
        }        

        private void InvalidateBestRoute()
        {
            _bestroute = new Lazy<ILogicalRoute>(ValidateBestRoute);
        }
        private ILogicalRoute ValidateBestRoute()
        {
            var value = Routes.GetRoute<ILogicalRoute>(IsRouteAvailable);
            return value;
        }
        /// <summary>
        /// Routes through the local address count as available without asking the table. All other
        /// routes depend on the table's view of their adapter.
        /// </summary>
        private bool IsRouteAvailable(ILogicalRoute route)
        {
            bool value;
            if (route.AdapterAddress == LocalAddress)
            {
                value = true;
            }
            else
            {
                value = Table.IsAdapterAvailable(route.AdapterAddress);
            }
            return value;
        }        
        private void SetModified()
        {
            LastModified = TimestampFactory.GetNextTimestamp();
            Expires = LastModified.AddSeconds(30);
            InvalidateBestRoute();
            Report();
        }
        private void Report()
        {
            Table.Report(this);
        }
    }
    /// <summary>
    /// Keeps routes in a SortedList keyed by GetKey, so enumeration runs from the lowest metric
    /// upward. Every access locks the list.
    /// </summary>
    class LogicalRouteCollection
    {
        private readonly SortedList<string, ILogicalRoute> _routes;
        protected LogicalEntry Entry { get; }
        public NetworkAddress LocalAddress => Entry.LocalAddress;

        public IEnumerable<ILogicalRoute> Routes => GetRoutes();

        public LogicalRouteCollection(LogicalEntry entry)
        {
            Entry = entry ?? throw new ArgumentNullException("entry");
            _routes = new SortedList<string, ILogicalRoute>();
        }
        /// <summary>
        /// When the key already exists, the stored route is kept and false is returned.
        /// </summary>
        public bool InsertRoute(ILogicalRoute route)
        {
            bool inserted = false;
            if (ShouldHonourRoute(route))
            {
                var key = route.GetKey();
                lock (_routes)
                {
                    if (!_routes.TryGetValue(key, out var existing))
                    {
                        _routes.Add(key, route);
                        inserted = true;
                    }
                }
            }
            return inserted;
        }
        public bool RemoveRoute(string key)
        {
            bool removed;
            lock (_routes)
            {
                removed = _routes.Remove(key);
            }
            return removed;
        }
        /// <summary>
        /// Only checks the routes: returns true if any stored route uses the adapter, and changes
        /// nothing.
        /// </summary>
        public bool AddAdapter(NetworkAddress address)
        {
            bool flag = false;
            lock (_routes)
            {
                foreach (var pair in _routes)
                {
                    if (pair.Value.AdapterAddress == address)
                    {
                        flag = true;
                        break;
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// Keys are gathered first and removed after the loop, because a SortedList cannot be
        /// changed while it is enumerated.
        /// </summary>
        public bool RemoveAdapter(NetworkAddress address)
        {
            bool removed = false;
            List<string> removals = null;

            lock (_routes)
            {
                foreach (var pair in _routes)
                {
                    if (pair.Value.AdapterAddress == address)
                    {
                        removals = removals ?? new List<string>();
                        removals.Add(pair.Value.GetKey());
                    }
                }
                if (removals != null)
                {
                    foreach (var key in removals)
                    {
                        removed |= _routes.Remove(key);
                    }
                }
            }
            return removed;
        }
        /// <summary>
        /// Returns the first match in key order, which is the lowest-metric route that passes the
        /// condition. Returns default(T) when nothing matches or the list is empty. With no
        /// condition, every route of type T passes.
        /// </summary>
        public T GetRoute<T>(Func<T, bool> condition = null)
        {
            condition = condition ?? ((T entry) => true);

            T value;
            lock (_routes)
            {
                value = _routes.Values
                    .OfType<T>()
                    .Where(condition)
                    .FirstOrDefault();
            }
            return value;
        }

        private IEnumerable<ILogicalRoute> GetRoutes()
        {
            lock (_routes)
            {
                return _routes.Values.ToList();
            }
        }
        /// <summary>
        /// The first value has the lowest metric because of the key order. An empty list gives
        /// int.MaxValue, so it never reads as loopback.
        /// </summary>
        private int GetMinimumMetric()
        {
            lock (_routes)
            {
                return _routes.Values.FirstOrDefault()?.Metric ?? int.MaxValue;
            }
        }
        /// <summary>
        /// For a loopback destination, or a route through the local address, any metric above 0 is
        /// refused. Any other route is refused once a metric-0 route is stored. Example: with a
        /// metric-0 route present, a later route of metric 2, or another of metric 0, is not
        /// inserted.
        /// </summary>
        private bool ShouldHonourRoute(ILogicalRoute route)
        {
            bool value = true;
            
            if (Entry.IsLocalLoopback && route.Metric > 0)
            {
                //ignore lna = localhost with no intermediate network link added
                value = false;
            }
            else if (route.AdapterAddress == LocalAddress && route.Metric > 0)
            {
                //ignore metrics > local host loopback using local address through route
                value = false;
            }
            else
            {
                int metric = GetMinimumMetric();
                if (metric == 0) //host loopback
                {
                    //ignore device routes once device loopback is added
                    value = false;
                }
            }
            return value;
        }
    }
}

namespace BRIVOTEC.Network.Logical
{
    public static class MessageClass
    {
        /// <summary>
        /// Returns false only for TransmissionStatusMessage instances, including subclasses.
        /// </summary>
        public static bool ShouldTransmissionStatusBeSent(this Message message)
        {
            return !(message is Messages.TransmissionStatusMessage);
        }
        /// <summary>
        /// Relay messages carry their own type, and every other message is resolved from its
        /// runtime class.
        /// </summary>
        public static Data.MessageType GetMessageType(this Message message)
        {
            Data.MessageType type;

            if (message is Physical.RelayMessage registration)
            {
                type = registration.Type;
            }
            else
            {
                type = GetMessageType(message.GetType());
            }
            return type;
        }

        /// <summary>
        /// A static cache shared by all threads, accessed only under a lock on itself.
        /// </summary>
        private static readonly Dictionary<Type, Data.MessageType> _typemap = new Dictionary<Type, Data.MessageType>();
        /// <summary>
        /// Reads a public static field named TypeID whose boxed value must be exactly a ushort, so
        /// a field of another integer type fails the pattern and throws. Successful results are
        /// cached per class. Failures are not cached, so every call for such a class logs a warning
        /// and throws again.
        /// </summary>
        public static Data.MessageType GetMessageType(Type messagetype)
        {
            Data.MessageType mt;

            lock (_typemap)
            {
                if (!_typemap.TryGetValue(messagetype, out mt))
                {
                    var idproperty = messagetype.GetField("TypeID", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);

                    ushort id;
                    if ((idproperty != null) && (idproperty.GetValue(null) is ushort one))
                    {
                        id = one;
                        mt = new Data.MessageType { TypeID = id };
                        _typemap.Add(messagetype, mt);
                    }
                    else
                    {
                        var message = "E3966-06: message class [" + messagetype.Name + "] does not have a [TypeID].";

                        Log.CreateWarning()
                            .WithHeader(message)
                            .Submit();
                        throw new NotSupportedException(message);
                    }
                }
            }
            return mt;
        }
    }
}
