/*
 * Reads the mapped column through ReadBinary, giving null for database NULL.
 */
using System;
using System.Data;

namespace Common.Data.Mappings
{
  public class BinaryMapping : Mapping
  {
    public override object ReadValue(IDataReader reader)
    {
      return reader.IsDBNull(Index) ? null : reader.ReadBinary(Index);
    }
  }
}
