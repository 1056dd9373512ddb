/*
 * Reads the mapped column as a boxed int, or null for database NULL.
 */
using System.Data;

namespace Common.Data.Mappings
{
  public class Int32Mapping : Mapping
  {
    public override object ReadValue(IDataReader reader)
    {
      return reader.IsDBNull(Index) ? null : (object)reader.GetInt32(Index);
    }
  }
}
