/*
 * Attachment query request for a key with a dirty-read option, and the response carrying the
 * matching records.
 */
using Cube.Attributes;
using Cube.Converters;
using Cube.Interface.Algorithm;
using Cube.Interface.Consensus;
using Cube.Interface.Media;
using Cube.Interface.Messages;
using Cube.Interface.Network;
using Cube.Transport.Network;
using Common;
using System.Linq;
using System.Collections.Generic;

namespace Cube.Interface.Messages { 
  public class QueryRequest : ProviderKeyRequest, IMessagePreferTCP {
    /// <summary>
    ///   Gets or sets a value indicating whether to read dirty.
    /// </summary>
    public bool ReadDirty { get; set; } = false;
    public AttachmentQuery Parameters { get; private set; }

    public QueryRequest() { }

    public QueryRequest(INode s, Address r, byte[] key, AttachmentQuery qpar)
      : base(s, r, key) => Parameters = qpar;
  }


  public class QueryResponse : ProviderResponse, IMessagePreferTCP {
    [DeferredElement]
    public AttachmentRecord[]  Records { get; private set; }

    public QueryResponse() { }
    public QueryResponse(
      QueryRequest request, IEnumerable<AttachmentRecord> records) : base(request)
    {
      // The records sequence is enumerated once into an array here, so later changes to the source
      // do not appear and a null sequence throws.
      Records = records.ToArray();
    }
  }
}
