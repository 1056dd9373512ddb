using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Common;

namespace SQL2DB.Language.DQL;

/// <summary>
/// The GROUP BY of a query: the expressions rows are grouped by.
/// </summary>
public class GroupingExpression : Bucket, IEnumerable<Bucket>
{
	private readonly List<Bucket> _values;

	public GroupingExpression(IEnumerable<Bucket> values)
	{
		_values = values.ToList();
	}

	public IEnumerator<Bucket> GetEnumerator() => _values.GetEnumerator();

	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

	public override string GetReparseableString() => "GROUP BY " + _values.Select(v => v.GetReparseableString()).ToSeparatorList();
}
