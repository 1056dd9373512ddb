using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SQL2DB.LogicalSchema;

namespace SQL2DB.Records;

/// <summary>
/// Lays out a table or parameter record: non-nullable fields first at 4-byte padded offsets,
/// nullable fields after them with no offset.
/// </summary>
internal class RecordLayout : ClientRecordLayout
{
	private readonly TableRecordField[] _fields;
	
	public string Name { get; private set; }

	int _nextoffset = 0;
	/// <summary>
	/// Gets the byte size of the fixed length part of a record.  This 
	/// does not include space needed to represent NULL values, nor
	/// does it include space needed for the variable length columns.
	/// </summary>
	public int FixedLength => _nextoffset;

	/// <summary>
	/// Gets the index of the first field that may be NULL.  The runtime
	/// record-layout is optimized so that NULL fields are stored together
	/// after all non-null fields, this allows us to store NULL indicators
	/// as a single block.
	/// </summary>
	public int FirstNullable { get; private set; }

	public bool IsLeafRecord { get;  set; }
	
	private RecordLayout(string name)
	{
		ID = -1;
		Name = name;
		FirstNullable = -1;
	}

	public RecordLayout(string name, IEnumerable<IColumnDefinition> columns) : this(name) 
	{
		var fields = new List<TableRecordField>();
		// Non-nullable columns are laid out first so that field indexes from FirstNullable on are
		// all nullable.
		var nonnulls = columns.Where(c => !c.IsNullable);

		TableRecordField f;

		foreach (var column in nonnulls)
		{
			f = new TableRecordField(fields.Count, column);
			f.Offset = _nextoffset;
			// Each slot is rounded up to a multiple of 4, so a 5-byte field takes 8 bytes and the
			// next offset moves from 0 to 8.
			_nextoffset += PadField(f.Length);

			fields.Add(f);
		}

		var nullables = columns.Where(c => c.IsNullable);

		foreach (var column in nullables)
		{
			// Only the first nullable column sets FirstNullable; with no nullable columns it stays
			// -1.
			if(FirstNullable < 0)
			{
				FirstNullable = fields.Count;
			}
			
			// Nullable fields keep Offset -1 and add nothing to FixedLength.
			f = new TableRecordField(fields.Count, column);
			// do not set offset for nullable
			
			fields.Add(f);
		}

		_fields = fields.ToArray();
	}

	/// <summary>
	/// Parameter records keep every parameter at a fixed offset in the given order, with no
	/// nullable split, so FirstNullable stays -1.
	/// </summary>
	public RecordLayout(string name, IEnumerable<IParameter> parameters) : this(name) 
	{
		var fields = new List<TableRecordField>();

		TableRecordField f;

		foreach (var param in parameters)
		{
			f = new TableRecordField(fields.Count, param);
			f.Offset = _nextoffset;
			_nextoffset += PadField(f.Length);

			fields.Add(f);
		}

		_fields = fields.ToArray();
	}

	protected override IRecordField[] ValidateFields() => _fields;

	/// <summary>
	/// Rounds up to the next multiple of 4: 0 gives 0, 1 to 4 give 4, 5 gives 8.
	/// </summary>
	int PadField(int p)
	{
		return (p + 3) & ~3;
	}
}
