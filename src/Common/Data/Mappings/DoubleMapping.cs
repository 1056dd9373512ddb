/*
 * Reads the mapped column as a boxed double, or null for database NULL.
 */
using System.Data;

namespace Common.Data.Mappings
{
  public class DoubleMapping : Mapping
  {
    public override object ReadValue(IDataReader reader)
    {
      return reader.IsDBNull(Index) ? null : (object)reader.GetDouble(Index);
    }
  }
}
