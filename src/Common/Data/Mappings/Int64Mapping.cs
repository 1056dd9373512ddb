/*
 * Reads the mapped column as a boxed long, or null for database NULL.
 */
using System.Data;

namespace Common.Data.Mappings
{
  public class Int64Mapping : Mapping
  {
    public override object ReadValue(IDataReader reader)
    {
      return reader.IsDBNull(Index) ? null : (object)reader.GetInt64(Index);
    }
  }
}
