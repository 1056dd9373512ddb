/*
 * Subscribe request naming a destination, brokers and an enable flag for a key, and the response
 * with a disposition.
 */
using Cube.Interface.Consensus;
using Cube.Interface.Network;
using Cube.Interface.Messages;
using System.Collections.Generic;
using System.Linq;

namespace Cube.Interface.Messages { 
  public class SubscribeRequest : ProviderKeyRequest {
    public Address         Destination        { get; set; }
    public Address[]       Brokers            { get; set; }
    public bool            Enable             { get; set; }

    public SubscribeRequest() { }

    public SubscribeRequest(INode s, Address r, byte[] key, Address destination, bool enable, IEnumerable<Address> brokers)
      : base(s, r, key)
    {
      Destination      = destination;
      Enable           = enable;
      // Brokers is copied into an array at construction; a null sequence throws.
      Brokers          = brokers.ToArray(); 
    }
  }

  public class SubscribeResponse : ProviderResponse {
    public SubscribeDisposition Disposition   { get; set; }

    public SubscribeResponse() { }
    /// <summary>
    /// Accepts any ProviderRequest; the base copies a key only when the request is a
    /// ProviderKeyRequest.
    /// </summary>
    public SubscribeResponse(ProviderRequest request, SubscribeDisposition disposition)
      : base(request) => Disposition = disposition;
  }
}
