/*
 * Export reply carrying an attachment bulk container and an anchor key.
 */
using Cube.Interface.Bulk;
using Cube.Interface.Network;

namespace Cube.Interface.Messages { 
  public class ExportResponse : ProviderResponse, IMessageWithBulkContainer, IMessageWithConsensusKey {
    public AttachmentBulkContainer Container { get; private set; }

    private ExportResponse() { }

    public ExportResponse(ExportRequest request, byte[] anchorkey, AttachmentBulkContainer container)
      : base(request)
    {
      Container = container;
      // Assigned after the base constructor, so it replaces any key copied from the request.
      Key       = anchorkey;
    }
  }
}
