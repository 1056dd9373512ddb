/*
 * Fills a nested object on the record. When the inner mapping yields a non-null value, Apply
 * reuses the member's current object or creates one with a parameterless constructor and stores it
 * on the record. The inner mapping then writes into that object.
 */
using System;
using System.Data;

namespace Common.Data.Mappings
{
  public class ContainerMapping : Mapping
  {
    public Type ContainerType { get { return Member.Type; } }

    public Mapping InnerMapping { get; private set; }

    public ContainerMapping(FieldOrPropertyMember member, int index)
    {
      Member = member;
      Index = index;
    }

    public override object ReadValue(IDataReader reader)
    {
      return InnerMapping.ReadValue(reader);
    }

    public override void Apply(IDataReader reader, object record)
    {
      if (ReadValue(reader) != null)
      {
        // get or create
        object ob = Member.GetValue(record);
        if (ob == null)
        {
          ob = Activator.CreateInstance(ContainerType);
          Member.SetValue(record, ob);
        }

        InnerMapping.Apply(reader, ob);
      }
    }

    public override void AddInnerMapping(Mapping inner)
    {
      if (InnerMapping == null)
      {
        InnerMapping = inner;
      }
      else
      {
        // Only one inner mapping may be attached; a second call throws.
        throw new InvalidOperationException();
      }
    }
  }
}
