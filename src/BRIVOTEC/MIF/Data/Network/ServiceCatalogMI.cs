/*
 * Flat records for service catalog queries. One type names the catalog accessor's implementation,
 * and the other is one row per binding of a published service.
 */
using System;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network.Logical.Data;
using Common;

namespace BRIVOTEC.MIF.Data.Network
{
    public class ServiceCatalogMI
    {
        public string Implementation;
    }

    [System.Serializable]
    public class ServicePublicationMI
    {
        public string Name;
        
        public string ServiceAddress;

        public string AdapterAddress;

        [ColumnDescriptor("date-time")]
        public DateTime Expires;

        public string Origin;
    }
}
