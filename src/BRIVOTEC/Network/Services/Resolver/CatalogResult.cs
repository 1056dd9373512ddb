using System.Collections.Generic;

namespace BRIVOTEC.Network.Services.Resolver
{
  /// <summary>
  /// Outcome of catalog operation.
  /// </summary>
  public class CatalogResult
    {
        /// <summary>
        /// Indication of whether the operation modified any entries.
        /// </summary>
        public bool Modified;

        /// <summary>
        /// Subset of service-adapter entries which require attempted forwarding due to either a new name, a new adapter for an existing name, or the need for a refresh.
        /// </summary>
        public List<ServiceAdapterEntry> Forwards;
    }
}
