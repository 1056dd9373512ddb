/*
 * Plain data holder grouping attachment records with an anchor key, content retention, flags and
 * storage bindings.
 */
namespace Cube.Interface.Bulk {
  public class AttachmentBulkContainer {
    public byte[] AnchorKey;
    public AttachmentBulkRecord[] Records;
    public RetentionBulkContainer ContentRetention;
    public AttachmentBulkFlags BulkFlags;
    public Consensus.IDataStorageBinding[] StorageBindings { get; set; }
  }
}
