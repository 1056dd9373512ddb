using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Physical.Elements;
using Common;
using Common.Logging;

namespace BRIVOTEC.Network.Services.Resolver
{
    /// <summary>
    /// Service catalog with specific requirements of service resolver.
    /// </summary>
    internal class ServiceCatalog : IServiceCatalog
    {
        /// <summary>
        /// Gets the service name validator.
        /// </summary>
        public static readonly Regex ServiceNameValidator = new Regex(
          "^[a-z0-9\\.\\:\\-_]+$",
          RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        /// <summary>
        /// Names map to service addresses, services map to adapter addresses, and adapters map to
        /// physical endpoints. Read walks these three maps in that order.
        /// </summary>
        private readonly Dictionary<string, NameEntry> _names;
        private readonly Dictionary<NetworkAddress, ServiceEntry> _services;
        private readonly Dictionary<NetworkAddress, AdapterEntry> _adapters;

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="adapter">Network adapter object.</param>
        public ServiceCatalog(INetworkAdapter adapter)
        {
            // A null adapter is rejected here, so LocalAddress and route checks can rely on
            // Adapter.
            Adapter = adapter ?? throw new ArgumentNullException();
            _names = new Dictionary<string, NameEntry>();
            _services = new Dictionary<NetworkAddress, ServiceEntry>();
            _adapters = new Dictionary<NetworkAddress, AdapterEntry>();
        }

        /// <summary>
        /// Gets the network adapter.
        /// </summary>
        /// <value>Adapter object.</value>
        public INetworkAdapter Adapter { get; }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        /// <value>Object label.</value>
        public object Label { get; set; }

        /// <summary>
        /// Gets the associated network adapter's local <see cref="NetworkAddress"/>.
        /// </summary>
        /// <value>Adapter address.</value>
        public NetworkAddress LocalAddress
        {
            get { return Adapter.LocalAddress; }
        }

        /// <summary>
        /// Gets a value indicating whether verbose trace is enabled.
        /// </summary>
        /// <value>True iff enabled.</value>
        protected bool Verbose
        {
            get { return ClassTrace.IsTraceEnabled(typeof(ServiceCatalogTraceFlag)); }
        }

        /// <summary>
        /// Gets the collection of names.
        /// </summary>
        /// <value>Collection of service names.</value>
        public IEnumerable<string> Names => _names.Keys;

        /// <summary>
        /// Gets the abstract object description.
        /// </summary>
        /// <returns>Description string.</returns>
        public override string ToString()
        {
            // Example: with Label "A" the result is "ServiceCatalog(A)". Without a label it is
            // just "ServiceCatalog".
            return GetType().Name + (Label == null ? "" : "("+Label?.ToString()+")" );
        }

        /// <summary>
        /// Conditionally writes binding and host-name data to trace.
        /// </summary>
        /// <param name="message">Message text.</param>
        /// <param name="data">Additional data.</param>
        protected void Trace(string message, params object[] data)
        {
            if (Verbose)
            {
                Log.Create(LogSeverity.Debug)
                  .WithHeader("[{0,-30}] {1}", this, message)
                  .WithData(data)
                  .Submit();
            }
        }

        #region API

        /// <summary>
        /// Publishes, revokes, or refreshes service bindings.
        /// </summary>
        /// <param name="element">Associated service resolver element.</param>
        /// <returns>Catalog operation outcome.</returns>
        public CatalogResult Write(ServiceResolverElement element)
        {
            #region preconditions

            // Validation throws before any map is touched, so a malformed name leaves the catalog
            // unchanged.
            string sname = ValidateServiceName(element.ServiceName);
            bool publish = element.Action == ServiceResolverAction.Publication;

            #endregion
            #region execution

            CatalogResult result = new CatalogResult();
            result.Forwards = new List<ServiceAdapterEntry>();
            bool modified = false;

            // The name entry is created for revocations too, so revoking under an unknown name
            // leaves an empty name entry behind.
            NameEntry name = GetNameEntry(sname, true);

            // A null endpoint list makes the call a no-op that returns an empty Forwards list and
            // Modified false.
            foreach (ServiceEndpointDescriptor endpoint in element.Endpoints ?? Enumerable.Empty<ServiceEndpointDescriptor>())
            {
                if (publish)
                {
                    ServiceEntry service = GetServiceEntry(endpoint.ServiceAddress, true);

                    foreach (AdapterData binding in endpoint.Bindings)
                    {
                        // The adapter's physical endpoints are merged before the service is linked
                        // to the adapter address. The non-short-circuit OR keeps every step
                        // running even once modified is already true.
                        modified |= GetAdapterEntry(binding.AdapterAddress, true).Apply(binding);
                        modified |= service.AddAdapter(binding.AdapterAddress, endpoint.ExpirationTime);
                    }

                    modified |= name.AddService(service.ServiceAddress);
                    // Only adapter entries still in the Initial state are reported for forwarding.
                    result.Forwards.AddRange(service.GetAdapterEntries(ServiceAdapterState.Initial));

                    Trace("M4029-06: INSERT " + sname + " -> " + endpoint.ServiceAddress + " via " + endpoint.Bindings.Select(u => (u.AdapterAddress + ": " + u.PhysicalEndpoints.ToSeparatorList())).ToSeparatorList(), Log.GetStackTrace());
                }
                else
                {
                    ServiceEntry service = GetServiceEntry(endpoint.ServiceAddress, false);
                    if (service != null)
                    {
                        // Only the service entry is dropped here. Adapter entries stay in their
                        // map and can still be found by other services.
                        lock (_services)
                        {
                            _services.Remove(endpoint.ServiceAddress);
                        }
                        result.Forwards.AddRange(service.GetAdapterEntries(ServiceAdapterState.Initial));
                    }

                    // This runs even when no service entry existed, so the name association is
                    // cleared in every case.
                    name.RemoveService(endpoint.ServiceAddress);


                    Trace("U4051-10: DELETE " + sname + " -> " + endpoint.ServiceAddress);
                }
            }

            result.Modified = modified;
            return result;            
            #endregion
        }

        /// <summary>
        /// Lookup the service endpoints for service-name.
        /// </summary>
        /// <param name="sname">Service-name.</param>
        /// <returns>Enumeration of service endpoint descriptors.</returns>
        public IEnumerable<ServiceEndpointDescriptor> Read(string sname)
        {
            NameEntry entry = GetNameEntry(sname, false);
            if (entry != null)
            {
                // Services with no available route are skipped, so a lookup never returns an
                // endpoint this node cannot reach.
                foreach (NetworkAddress serviceaddress in entry.ServiceAddresses.Where(e => Adapter.IsRouteAvailable(e)))
                {
                    ServiceEntry sentry = GetServiceEntry(serviceaddress, false);

                    if (sentry != null)
                    {
                        var bindings = new List<AdapterData>();

                        foreach (NetworkAddress adapteraddress in sentry.AdapterAddresses)
                        {
                            // Adapter addresses with no adapter entry are skipped rather than
                            // failing the lookup.
                            AdapterEntry aentry = GetAdapterEntry(adapteraddress, false);
                            if (aentry != null)
                            {
                                bindings.Add(aentry.GetBinding());
                            }
                        }

                        // A service whose adapters are all unknown yields no descriptor, only a
                        // log line.
                        if (0 < bindings.Count)
                        {
                            ServiceEndpointDescriptor sep = new ServiceEndpointDescriptor();
                            sep.ServiceAddress = serviceaddress;
                            sep.ExpirationTime = sentry.ExpirationTime;
                            sep.Origin = LocalAddress;
                            sep.Bindings = bindings;
                            yield return sep;
                        }
                        else
                        {
                            Log.Restraint("R4852-15: no bindings!");
                        }
                    }
                }
            }
        }

        #endregion
        #region internal

        /// <summary>Return existing (or create new) entry objects.</summary>
        /// <param name="address">Adapter address.</param>
        /// <param name="create">Indicates whether to get existing or create.</param>
        /// <returns>Matching object, or null.</returns>
        private AdapterEntry GetAdapterEntry(NetworkAddress address, bool create)
        {
            AdapterEntry result;

            // Each map is locked on its own. Two calls can therefore create and read entries at
            // once, but one Write is not atomic across maps.
            lock (_adapters)
            {
                // When create is false, a missing key leaves result null, which callers must
                // check.
                if (!_adapters.TryGetValue(address, out result) && create)
                {
                    result = new AdapterEntry(address);
                    _adapters.Add(address, result);
                }
            }

            return result;
        }

        /// <summary>Return existing (or create new) entry objects.</summary>
        /// <param name="address">Service address.</param>
        /// <param name="create">Indicates whether to get existing or create.</param>
        /// <returns>Matching object, or null.</returns>
        private ServiceEntry GetServiceEntry(NetworkAddress address, bool create)
        {
            ServiceEntry result;

            lock (_services)
            {
                if (!_services.TryGetValue(address, out result) && create)
                {
                    result = new ServiceEntry(address);
                    _services.Add(address, result);
                }
            }

            return result;
        }

        /// <summary>Return existing (or create new) entry objects.</summary>
        /// <param name="sname">Service name.</param>
        /// <param name="create">Indicates whether to get existing or create.</param>
        /// <returns>Matching object, or null.</returns>
        private NameEntry GetNameEntry(string sname, bool create)
        {
            NameEntry result;

            lock (_names)
            {
                if (!_names.TryGetValue(sname, out result) && create)
                {
                    result = new NameEntry(sname);
                    _names.Add(sname, result);
                }
            }

            return result;
        }

        /// <summary>
        /// Validates service name.
        /// </summary>
        /// <param name="argument">Argument.</param>
        /// <returns>Instance.</returns>
        private string ValidateServiceName(string argument)
        {
            // Rejects null, blank, or anything outside letters, digits and '.', ':', '-', '_'. The
            // check ignores case, so "My.Svc" passes.
            if (String.IsNullOrWhiteSpace(argument) || !ServiceNameValidator.IsMatch(argument))
            {
                throw new ServiceNameException("E4050-03: service-name was missing or malformed.");
            }

            return argument;
        }

        #endregion
    } // class
}
