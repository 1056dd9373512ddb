/*
 * Result of a key enumeration; an empty Keys array ends KeySetEnumeration's paging.
 */
namespace Cube.Interface.Bulk {
  public class EnumerationBulkContainer {
    public EnumerationBulkRecord[] Keys;
  }
}
