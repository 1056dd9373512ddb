using System.Collections.Generic;
using System.Linq;

using Common;

namespace SQL2DB.Language;

/// <summary>
/// A list of expressions, for example the values a spooler keeps of each row.
/// </summary>
public class ValueList : Bucket
{
	private readonly List<Bucket> _values;

	public ValueList(IEnumerable<Bucket> values)
	{
		_values = values.ToList();
	}

	public override string GetReparseableString() => "(" + _values.Select(v => v.GetReparseableString()).ToSeparatorList() + ")";
}
