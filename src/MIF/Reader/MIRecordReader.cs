using System;
using Common;
using MIF.Data.RecordSets;

namespace MIF.Reader
{
	/// <summary>
	/// Reads one column of a typed record through the column's accessor.
	/// </summary>
	public static class MIRecordReader
	{
		public static object ReadFieldValue(Type type, MIColumn column, object item)
		{
			if (column.Accessor is FieldOrPropertyMember member)
				return member.GetValue(item);

			throw new ArgumentException($"E4106-38: MI column {column.Name.Quote()} of [{type}] has no accessor.");
		}
	}
}
