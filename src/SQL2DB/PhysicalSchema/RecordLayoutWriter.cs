/*
 * Writes a record layout as a header value, the column count, and then for each column its type
 * ID, a flag set, an optional length and an optional name, closing with a zero.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;
using SQL2DB.DataTypes.Abstract;
using SQL2DB.Diagnostics;
using SQL2DB.Extensions;
using SQL2DB.Language;
using SQL2DB.LogicalSchema;


namespace SQL2DB.PhysicalSchema;

internal class RecordLayoutWriter
{
	public byte[] Serialize(IEnumerable<Bucket> values, bool includenames = true)
	{
		byte[] data;
		using (var s = new MemoryStream())
		{
			Serialize(s, values, includenames);
			data = s.ToArray();
		}
		return data;
	}

	public void Serialize(Stream s, IEnumerable<Bucket> values, bool includenames = true)
	{
		string? name = default;

		// header..
		s.WriteVarInteger(8L);

		// column count..
		s.WriteVarInteger(values.Count());

		foreach (var entry in values)
		{
			var dt = entry.BucketDataType;

			// data-type..
			var dtid = dt.SerializeAsTypeID;
			RuntimeChecking.Check(dtid != DataTypeIdentifier.Undefined, "E4241-08: record layout bucket [" + entry + "] datatype undefined.");

			// field length..
			var isfixed = dt is FixedLengthDataType;
			var isvariable = dt is VariableLengthDataType;

			// A name is written only when names are requested and the value carries a non-empty
			// one; the else branch resets the variable, which is shared across loop iterations.
			if (includenames && entry is INamedValue namedvalue && !string.IsNullOrEmpty(name = namedvalue.Name))
			{
				// name
			}
			else
			{
				name = null;
			}

			var maxlength = 0;
			var flags = VM_RECORD_FIELD_FLAGS.None;
			if (isfixed)
			{
				flags |= VM_RECORD_FIELD_FLAGS.FieldLength;
				maxlength = dt.FixedPartLength;
				RuntimeChecking.Check(0 < maxlength, "E4241-09: non-zero field length required.");
			}
			else if (isvariable)
			{
				flags |= VM_RECORD_FIELD_FLAGS.MaximumLength;
				// A variable-length column with no declared maximum falls back to the largest
				// length its type allows.
				maxlength = 0 < dt.MaximumLength ? dt.MaximumLength : dt.MaximumAllowableLength;
			}
			if (name != null)
			{
				flags |= VM_RECORD_FIELD_FLAGS.FieldName;
			}

			// encode..
			s.WriteVarInteger((long)dtid);
			s.WriteVarInteger((long)flags);
			if (0 < maxlength) s.WriteVarInteger(maxlength);
			if (name != null) s.WriteString(name);
		}
		// A trailing zero closes the layout after the last column.
		s.WriteVarInteger(0);
	}
}
