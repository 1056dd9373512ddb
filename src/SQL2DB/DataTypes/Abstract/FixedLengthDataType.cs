namespace SQL2DB.DataTypes.Abstract;

/// <summary>
/// Base of the types whose values all take the same number of bytes.
/// </summary>
public abstract class FixedLengthDataType : DataType
{
}
