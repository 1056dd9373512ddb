/*
 * Reads the mapped column as a boxed decimal, or null for database NULL.
 */
using System.Data;

namespace Common.Data.Mappings
{
  public class DecimalMapping : Mapping
  {
    public override object ReadValue(IDataReader reader)
    {
      return reader.IsDBNull(Index) ? null : (object)reader.GetDecimal(Index);
    }
  }
}
