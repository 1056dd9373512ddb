/*
 * Converts an integer column to the given enum type; NULL maps to the zero value and never to
 * null, so Apply always assigns the member.
 */
using System;
using System.Data;

namespace Common.Data.Mappings
{
  public class EnumMapping : Mapping
  {
    Type EnumType { get; }

    public EnumMapping(Type type)
    {
      EnumType = type;
    }

    public override object ReadValue(IDataReader reader)
    {
      int ival = reader.IsDBNull(Index) ? 0 : reader.GetInt32(Index);
      return Enum.ToObject(EnumType, ival);
    }
  }
}
