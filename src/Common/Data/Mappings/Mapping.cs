/*
 * Base for column-to-member mappings: each subclass reads the column at Index, and Apply writes
 * non-null results to Member, leaving the member untouched for null.
 */
using System;
using System.Data;

namespace Common.Data.Mappings
{
  public abstract class Mapping
  {
    public int Index;
    public FieldOrPropertyMember Member;

    public abstract object ReadValue(IDataReader reader);
    public virtual void Apply(IDataReader reader, object record)
    {
      object val = ReadValue(reader);
      if (val != null)
      {
        Member.SetValue(record, val);
      }
    }

    public virtual void AddInnerMapping(Mapping inner) => throw new InvalidOperationException();
  }
}
