using System;

namespace SQL2DB.Diagnostics;

/// <summary>
/// A VDB client object was used in a way its state does not allow.
/// </summary>
public class ClientException : StatusException
{
	public ClientException(DB_STATUS status, string message) : base(status, message)
	{
	}
}

/// <summary>
/// A NULL record value was read as a value type.
/// </summary>
public class RecordFieldNullException : InvalidCastException
{
	public RecordFieldNullException(string message) : base(message)
	{
	}
}

/// <summary>
/// A record value was read as a type it cannot be converted into.
/// </summary>
public class IncompatibleDataTypeException : InvalidCastException
{
	public IncompatibleDataTypeException(Type expected, Type actual)
		: base("E2151-28: record value of type [" + actual.Name + "] cannot be converted into [" + expected.Name + "].")
	{
	}
}
