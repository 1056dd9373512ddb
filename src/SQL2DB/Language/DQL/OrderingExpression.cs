using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Common;

using SQL2DB.Language.Abstract;
using SQL2DB.LogicalSchema;
using SQL2DB.QueryPlanning;

namespace SQL2DB.Language.DQL;

/// <summary>
/// The ORDER BY of a query. Each entry that is a plain column gives an ordering argument, so an
/// index in that order can spare the sort.
/// </summary>
public class OrderingExpression : Bucket, IEnumerable<OrderingValue>, ISearchArgumentSource
{
	private readonly List<OrderingValue> _values;

	public OrderingExpression(IEnumerable<OrderingValue> values)
	{
		_values = values.ToList();
	}

	public int Count => _values.Count;

	public IEnumerable<ISearchArgument> QuerySearchArguments()
	{
		var result = new List<ISearchArgument>();
		for (var position = 0; position < _values.Count; position++)
		{
			if (_values[position].Expression is IQueryColumn column)
			{
				result.Add(new SearchArgument(column, _values[position].Order, position));
			}
		}
		return result;
	}

	public IEnumerator<OrderingValue> GetEnumerator() => _values.GetEnumerator();

	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

	public override string GetReparseableString() => "ORDER BY " + _values.Select(v => v.GetReparseableString()).ToSeparatorList();
}
