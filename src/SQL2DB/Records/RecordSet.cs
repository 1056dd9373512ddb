/*
 * Holds result rows as a read-only list of Record objects that share one layout; rows are appended
 * internally as object arrays.
 */
using System.Collections;
using System.Collections.Generic;

using SQL2DB.LogicalSchema;

namespace SQL2DB.Records;

public class RecordSet :  IReadOnlyList<Record>
{
	internal RecordSet(IRecordLayout layout)
	{
		Layout = layout;
	}

	public int FieldCount => Layout.Fields.Length;

	public Record this[int index] => _records[index];

	List<Record> _records = new List<Record>();

	internal void AddRecord(object[] record)
	{
		// Each record keeps a reference to this set.
		_records.Add(new Record(this, record));
	}

	public int Count => _records.Count;

	public IRecordLayout Layout { get; }
	
	public IEnumerator<Record> GetEnumerator()
	{
		return _records.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return _records.GetEnumerator();
	}
}
