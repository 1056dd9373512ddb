/*
 * Reads a 64-bit integer column as an exactly equal decimal; NULL gives null.
 */
using System.Data;

namespace Common.Data.Mappings
{
  public class Int64ToDecimalMapping : Mapping
  {
    public override object ReadValue(IDataReader reader)
    {
      return reader.IsDBNull(Index) ? null : (object)new decimal(reader.GetInt64(Index));
    }
  }
}
