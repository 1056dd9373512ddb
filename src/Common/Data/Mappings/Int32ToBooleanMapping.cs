/*
 * Maps an integer column to bool, with any nonzero value true; NULL reads as 0, so false.
 */
using System;
using System.Data;

namespace Common.Data.Mappings
{
  public class Int32ToBooleanMapping : Mapping
  {
    public override object ReadValue(IDataReader reader)
    {
      int ival = reader.IsDBNull(Index) ? 0 : reader.GetInt32(Index);
      return (0 != ival);
    }
  }
}
