/*
 * Turns stored bytes back into structures: one reader walks a record's field data using its
 * layout's presence bitmap, and the other parses a serialized field layout into typed record
 * fields.
 */
using System.Collections.Generic;
using System.IO;
using Common;
using SQL2DB.DataTypes.Abstract;
using SQL2DB.Factory;
using SQL2DB.LogicalSchema;

namespace SQL2DB.PhysicalSchema;

internal class RecordDataReader
{
	public RecordDataReader()
	{
	}

	public object[] Deserialize(IRecordLayout layout, byte[] data)
	{
		// Field data starts right after the presence bitmap, and each present field moves the
		// offset on by its length, so absent fields take no space and their slots stay null.
		var bitmapoffset = layout.BitmapSize;
		var fieldcount = layout.Fields.Length;
		object[] values;
		values = new object[fieldcount];
		for (int i = 0; i < fieldcount; i++)
		{
			var field = layout.Fields[i];
			if (layout.GetBitmapBit(data, i))
			{
				var value = field.DataType.ExtractRecordValue(data, bitmapoffset);
				values[i] = value;
				bitmapoffset += field.Length;
			}
		}
		return values;
	}
}

internal class RecordLayoutReader
{
	public IEnumerable<IRecordField> Deserialize(byte[] buffer)
	{
		List<IRecordField> fields = new List<IRecordField>();
		using (var s = new MemoryStream(buffer))
		{
			var syntaxid = (SchemaSyntaxIdentifier)(int)s.ReadVarInteger();
			var fieldcount = (int)s.ReadVarInteger();
			for (int i = 0; i < fieldcount; i++)
			{
				var dataid = (DataTypeIdentifier)(int)s.ReadVarInteger();
				var dt = DataTypeFactory.Create(dataid);

				var flags = (VM_RECORD_FIELD_FLAGS)(int)s.ReadVarInteger();
				var hasLength = (flags & VM_RECORD_FIELD_FLAGS.FieldLength) != 0;
				var hasMaximum = (flags & VM_RECORD_FIELD_FLAGS.MaximumLength) != 0;
				var hasName = (flags & VM_RECORD_FIELD_FLAGS.FieldName) != 0;

				if (hasLength || hasMaximum)
				{
					// A fixed length and a maximum length share one slot, so either flag means
					// exactly one length value follows the flags.
					dt.SetMaximumLength((int)s.ReadVarInteger());
				}
				var name = hasName ? s.ReadString() : null;
				fields.Add(new Records.ClientRecordField(i, dt, name));
			}
		}
		return fields;
	}
}
