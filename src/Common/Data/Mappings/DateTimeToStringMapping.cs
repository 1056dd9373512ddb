/*
 * Turns a date-time column into a round-trip "O" format string, or null for database NULL.
 */
using System;
using System.Data;

namespace Common.Data.Mappings
{
  public class DateTimeToStringMapping : Mapping
  {
    public override object ReadValue(IDataReader reader)
    {
      string sval = null;

      if (!reader.IsDBNull(Index))
      {
        sval = reader.GetDateTime(Index).ToString("O");
      }

      return sval;
    }
  }
}
