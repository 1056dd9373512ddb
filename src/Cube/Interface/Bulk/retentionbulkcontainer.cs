/*
 * Array of retention records; ToString shows the count, or nothing when Records is null.
 */
namespace Cube.Interface.Bulk {
  public class RetentionBulkContainer {
    public RetentionBulkRecord[] Records;

    public override string ToString() {
      return GetType().Name
        + "(" + Records?.Length + ")";
    }
  }
}
