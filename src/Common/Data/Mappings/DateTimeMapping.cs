/*
 * Reads a date-time column and labels it UTC with its ticks unchanged, so no conversion occurs;
 * NULL gives null.
 */
using System;
using System.Data;

namespace Common.Data.Mappings
{
  public class DateTimeMapping : Mapping
  {
    public override object ReadValue(IDataReader reader)
    {
      return reader.IsDBNull(Index) ?
        null : (object)new DateTime(reader.GetDateTime(Index).Ticks, DateTimeKind.Utc);
    }
  }
}
