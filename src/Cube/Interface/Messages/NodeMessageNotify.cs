/*
 * Notify request and response for a key, and a notify indication sent back along an existing
 * subscription.
 */
using Cube.Interface.Network;
using Cube.Interface.Messages;

namespace Cube.Interface.Messages { 
  public class NotifyRequest : ProviderRequest {
    public byte[]           Key             { get; set; }
    
    public NotifyRequest() { }

    public NotifyRequest(INode s, Address r, byte[] key) : base(s, r) => Key = key;
  }

  public class NotifyResponse : ProviderResponse {
    public NotifyResponse() { }
    public NotifyResponse(NotifyRequest request) : base(request) { }
  }

  public class NotifyIndication : ProviderMessage {
    public byte[]         Key               { get; set; }
    public long           BySubscription    { get; set; }

    public NotifyIndication() { }

    /// <summary>
    /// Reverses the subscribe request's addresses, so the indication travels from the
    /// subscription's recipient back to its sender, and stores the request sequence in
    /// BySubscription to tie it to that subscription.
    /// </summary>
    public NotifyIndication(SubscribeRequest request, byte[] key)
    {
      Sender          = request.Recipient;
      Recipient       = request.Sender;
      BySubscription  = request.Sequence;
      Key             = key;
    }
  }
}
