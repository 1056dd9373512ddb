/*
 * Retain request and response whose parameters and status are stored untyped, though the
 * constructors accept only retention parameters and a retention result.
 */
using Cube.Interface.Consensus;
using Cube.Interface.Network;
using Cube.Interface.Messages;

namespace Cube.Interface.Messages { 
  public class RetainRequest : ProviderRequest {
    public object Parameters { get; private set; }

    public RetainRequest() { }

    public RetainRequest(INode s, Address r, RetentionParameters p)
      : base(s, r) => Parameters = p;
  }

  public class RetainResponse : ProviderResponse {
    public object Status { get; private set; }

    public RetainResponse() { }

    public RetainResponse(RetainRequest request, RetentionResult status)
      : base(request) => Status = status;
  }
}
