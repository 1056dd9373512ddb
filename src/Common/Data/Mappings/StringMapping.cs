using System;
using System.Data;
using System.Text;

namespace Common.Data.Mappings
{
  public class StringMapping : Mapping
  {
    public override object ReadValue(IDataReader reader)
    {
      // NULL maps to null, so Apply leaves the member unchanged.
      return reader.IsDBNull(Index) ? null : reader.GetString(Index);
    }
  }
}
