/*
 * Get request and response for one storage key; the response streams content and may add
 * retention, replication and storage binding data.
 */
using Cube.Attributes;
using Cube.Interface.Bulk;
using Cube.Interface.Consensus;
using Cube.Interface.Messages;
using Cube.Interface.Network;
using System.IO;

namespace Cube.Interface.Messages { 
  public class GetRequest : ProviderKeyRequest {
    public GetEffects Actions { get; set; }

    public GetRequest() { }
    public GetRequest(INode s, Address r, byte[] key)
      : base(s, r, key) { }
  }

  public class GetResponse : ProviderResponse {
    [DeferredElement]
    public Stream         Content { get; private set; }
    public RetentionInfo[] RetentionInfos;
    public RetentionBulkContainer ReplicationData;

    public IDataStorageBinding
                            StorageBindings { get; set; }

    public GetResponse() { }
    /// <summary>
    /// The base constructor swaps sender and recipient, copies the request key and sets ReplyTo to
    /// the request sequence, so only content is set here.
    /// </summary>
    public GetResponse(GetRequest request, Stream content) : base(request)
      => Content = content;
  }
}
