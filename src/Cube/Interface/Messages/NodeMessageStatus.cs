/*
 * Status request with flags asking for a node's network address and authenticated name, and a
 * response with a field for each.
 */
namespace Cube.Interface.Messages { 
  public class StatusRequest : ProviderRequest {
    public bool     RequestNetworkAddress           { get; set; }
    public bool     RequestAuthenticatedName        { get; set; }

    public StatusRequest() { }
  }

  public class StatusNetworkAddress { 
    public string Contingent;
    public string Name;
    public byte[] LogicalAddress;
    public string URI;
  }

  public class StatusResponse : ProviderResponse {
    public StatusNetworkAddress NetworkAddress;
    public string AuthenticatedName;

    public StatusResponse() { }
    public StatusResponse(StatusRequest request) : base(request) { }
  }
}
