using Cube.Attributes;
using Cube.Converters;
using Cube.Interface.Network;

namespace Cube.Interface.Messages {
  /// <summary>
  ///   Describes the base type for consensus providers query messages.
  /// </summary>
  public abstract class ProviderMessage : CubeNetworkMessage, IMessageToAcknowledge, IMessagePreferTCP {
    public override string ToString() => MessageTraceFormatter.ToDebugString(this);
  }

  /// <summary>
  ///   Describes the base type for consensus provider request messages.
  /// </summary>
  public abstract class ProviderRequest : ProviderMessage, IMessageRequest, IMessageWithAuthorization {
    public AuthorizationTicket Ticket { get; set; }

    /// <summary>
    ///   Initializes a new instance of the <see cref="ProviderRequest"/> class.
    /// </summary>
    protected ProviderRequest() { }

    /// <summary>
    ///   Initializes a new instance of the <see cref="ProviderRequest"/> class with
    ///     the specified parameters.
    /// </summary>
    ///
    /// <param name="s">node to be associated with the sender address.</param>
    /// <param name="r">recipient's logical network address.</param>
    public ProviderRequest(INode s, Address r)
    {
      // s must not be null; the sender address is taken from the node.
      Sender = s.Address;
      Recipient = r;
    }
  }

  /// <summary>
  ///   Describes the base type for consensus provider key request messages.
  /// </summary>
  public abstract class ProviderKeyRequest : ProviderRequest, IMessageWithConsensusKey {
    public byte[] Key { get; set; }

    /// <summary>
    ///   Initializes a new instance of the <see cref="ProviderKeyRequest"/> class.
    /// </summary>
    protected ProviderKeyRequest() { }
    
    /// <summary>
    ///   Initializes a new instance of the <see cref="ProviderKeyRequest"/> class
    ///     with the specified parameters.
    /// </summary>
    ///
    /// <param name="s">node to be associated with the sender address.</param>
    /// <param name="r">recipient's logical network address.</param>
    /// <param name="key">storage key.</param>
    public ProviderKeyRequest(INode s, Address r, byte[] key) : base(s, r) => Key = key;
  }

  /// <summary>
  ///   Describes the base type for a consensus provider response message.
  /// </summary>
  public abstract class ProviderResponse : ProviderMessage, IMessageResponse, IConsecutiveMessage, IMessageWithConsensusKey 
  {
    public byte[]         Key       { get; set; }
    public long           ReplyTo   { get; set; }
    public double         HostDuration { get; set; }

    public ProviderResponse() { }

    /// <summary>
    /// Swaps sender and recipient so the reply goes back to the requester. ReplyTo takes the
    /// request sequence, which ties the two together. Key is copied only from keyed requests and is
    /// otherwise null.
    /// </summary>
    public ProviderResponse(ProviderRequest request)
    {
      Sender    = request.Recipient;
      Recipient = request.Sender;
      Key       = (request as ProviderKeyRequest)?.Key;
      ReplyTo   = request.Sequence;
    }
  }

  /// <summary>
  ///   Describes the generic error response message. 
  /// </summary>
  public class ProviderErrorResponse : ProviderResponse
  {
    public ErrorDescriptor[] Errors;

    /// <summary>
    /// The private constructor leaves Errors null.
    /// </summary>
    private ProviderErrorResponse() { }

    public ProviderErrorResponse(ProviderRequest request, ErrorDescriptor[] errors) : base(request)
    {
      Errors         = errors;
    }
  }
}
