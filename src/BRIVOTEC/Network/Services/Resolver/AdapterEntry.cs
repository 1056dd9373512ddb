using BRIVOTEC.Network.Physical.Elements;
using System.Collections.Generic;
using System.Linq;

namespace BRIVOTEC.Network.Services.Resolver
{
  /// <summary>
  /// Representation of a physical adapter endpoint.
  /// </summary>
  internal class AdapterEntry
    {
        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="address"> adapter address.</param>
        public AdapterEntry(NetworkAddress address)
        {
            // The endpoint set starts empty and is only filled through AddEndpoint or Apply.
            AdapterAddress = address;
            Endpoints = new HashSet<string>();
        }

        /// <summary>
        /// Gets the remote node entry-adapter physical <see cref="NetworkAddress"/>.
        /// </summary>
        /// <value>Adapter address.</value>
        public NetworkAddress AdapterAddress { get; }

        /// <summary>
        /// Gets the physical endpoints.
        /// </summary>
        /// <value>List of physical endpoints.</value>
        public HashSet<string> Endpoints { get; }

        /// <summary>
        /// Adds endpoint derived from network element.
        /// </summary>
        /// <param name="uri">Endpoint URI.</param>
        /// <returns>Returns true iff new.</returns>
        public bool AddEndpoint(string uri)
        {
            // This uses set semantics, so a URI already present is ignored and the call returns
            // false.
            return Endpoints.Add(uri);
        }

        /// <summary>
        /// Applies physical <see cref="AdapterData"/> description.
        /// </summary>
        /// <param name="ad">Adapter data instance.</param>
        /// <returns>Returns true iff new.</returns>
        public bool Apply(AdapterData ad)
        {
            bool result = false;

            // A null AdapterData or a null endpoint list counts as empty. The call then adds
            // nothing and returns false.
            foreach (string uri in ad?.PhysicalEndpoints ?? Enumerable.Empty<string>())
            {
                // The non-short-circuit OR makes every URI get added, even after an earlier one
                // was already new.
                result |= AddEndpoint(uri);
            }

            return result;
        }

        /// <summary>
        /// Gets corresponding <see cref="AdapterData"/> description.
        /// </summary>
        /// <returns>Adapter data instance.</returns>
        public AdapterData GetBinding()
        {
            AdapterData result = new AdapterData();
            result.AdapterAddress = AdapterAddress;
            // ToList copies the set, so endpoints added later do not show up in a binding already
            // returned.
            result.PhysicalEndpoints = Endpoints.ToList();
            return result;
        }
    } // class
}
