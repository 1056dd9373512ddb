/*
 * Plain record with a byte array D and an integer Purpose; KeySetEnumeration yields D.
 */
namespace Cube.Interface.Bulk {
  public class EnumerationBulkRecord {
    public byte[] D;
    public int Purpose;
  }
}
