using System.Linq;
using System.Security.Cryptography;

using SQL2DB.DataTypes.Abstract;
using SQL2DB.LogicalSchema;

namespace SQL2DB.Records;

/// <summary>
/// A record field backed by a column, a parameter or an explicit data type; when a column is set it
/// wins over a parameter, and a parameter over the explicit type.
/// </summary>
internal class TableRecordField: ITableRecordField, IProcedureParameterField
{
	DataType? _explicitdt;

	public int FieldIndex { get; set; }

	public IColumnDefinition? Column { get; private set; }

	public IParameter? Parameter { get; private set; }

	public int Offset { get; set; }
	
	/// <summary>
	/// Gets the <i>fixed length</i> bytes that this field occupies, this is 0 for nullable
	/// fields (since those are not stored within the record), and for variable sized fields
	/// (since the length cannot be determined from the schema).
	/// </summary>
	public int Length => DataType == null ? 0 : DataType.FixedPartLength!;

	public string Name
	{
		get
		{
			if(Column != null) return Column.Name;
			else if(Parameter != null) return Parameter.Name;
			else return "#" + FieldIndex;
		}
	}

	public IDataType? DataType
	{
		get
		{
			if(Column != null) return Column.DataType;
			else if(Parameter != null) return Parameter.DataType;
			else return _explicitdt;
		}
	}

	public TableRecordField(int index, IColumnDefinition column)
	{
		FieldIndex = index;
		Column = column;
		// Offset -1 means no offset is assigned until a layout sets one.
		Offset = -1;
	}

	public TableRecordField(int index, IParameter param)
	{
		Parameter = param;
		FieldIndex = index;
		Offset = -1;
	}

	public TableRecordField(int index, DataType dt)
	{
		FieldIndex = index;
		_explicitdt = dt;
		Offset = -1;
	}
}
