/*
 * Serializable snapshot of a service catalog, produced by ServiceCatalogMIAccessor.Read as a fully
 * built list.
 */
using System.Collections.Generic;

namespace BRIVOTEC.MIF.Network
{
    [System.Serializable]
    public class Catalog
    {
        public List<Data.Network.ServicePublicationMI> Services;
    }
}
