using SQL2DB.DataTypes.Abstract;
using SQL2DB.LogicalSchema;

namespace SQL2DB.Records;

/// <summary>
/// A field of a record layout the engine sent; a field without a name is named by its index.
/// </summary>
internal class ClientRecordField : IRecordField
{
	public ClientRecordField(int index, DataType datatype, string? name)
	{
		DataType = datatype;
		Name = name ?? "#" + index;
	}

	public string Name { get; }

	public IDataType? DataType { get; }

	public int Length => DataType!.FixedPartLength;
}
