/*
 * Reads the mapped column as a boxed bool, or null for database NULL.
 */
using System.Data;

namespace Common.Data.Mappings
{
  public class BooleanMapping : Mapping
  {
    public override object ReadValue(IDataReader reader)
    {
      return reader.IsDBNull(Index) ? null : (object)reader.GetBoolean(Index);
    }
  }
}
