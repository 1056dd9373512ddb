/*
 * Reads an integer column as its decimal text, e.g. 42 gives "42"; NULL gives null.
 */
using System;
using System.Data;

namespace Common.Data.Mappings
{
  public class Int32ToStringMapping : Mapping
  {
    public override object ReadValue(IDataReader reader)
    {
      return reader.IsDBNull(Index) ? null : reader.GetInt32(Index).ToString();
    }
  }
}
