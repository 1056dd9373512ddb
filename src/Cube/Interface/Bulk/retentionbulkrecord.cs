/*
 * Plain retention record: PAID, QR, CW, a generation number and a disposition.
 */
namespace Cube.Interface.Bulk {
  public class RetentionBulkRecord {
    public byte[] PAID;
    public RetentionPolicyClass QR;
    public long CW;
    public long Generation;
    public RetentionDisposition Disposition;
  }
}
