namespace SQL2DB.Records;

/// <summary>
/// One record of a record set: the field values in layout order.
/// </summary>
public class Record
{
	private readonly object[] _values;

	internal Record(RecordSet set, object[] values)
	{
		Set = set;
		_values = values;
	}

	public RecordSet Set { get; }

	public object this[int index] => _values[index];
}
