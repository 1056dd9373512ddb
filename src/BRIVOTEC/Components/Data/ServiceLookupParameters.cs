/*
 * Plain data carriers for a service lookup: the request holds a name and depth, the result holds
 * the name plus its endpoint descriptors.
 */
using System.Collections.Generic;
using BRIVOTEC.Network.Logical.Data;

namespace BRIVOTEC.Components.Data;

public class ServiceLookupParameters
{
    public string ServiceName;
    public int Depth;
}

public class ServiceLookupResult
{
    public string ServiceName;
    public List<ServiceEndpointDescriptor> Endpoints;
}
