/*
 * Passes the raw column value through a caller-supplied converter; database NULL arrives as
 * DBNull.Value, so the converter sees it, and a null result makes Apply skip the member.
 */
using System;
using System.Data;

namespace Common.Data.Mappings
{
  public class CustomMapping : Mapping
  {
    protected Func<object, object> Converter { get; }

    public CustomMapping(FieldOrPropertyMember member, int index, Func<object, object> converter)
    {
      Index = index;
      Member = member;
      Converter = converter;
    }

    public override object ReadValue(IDataReader reader)
    {
      object xval = reader.GetValue(Index);
      object oval = Converter(xval);

      return oval;
    }

  }
}
