using System.Collections.Generic;
using System.Linq;

using Common;

using SQL2DB.Language.Abstract;
using SQL2DB.LogicalSchema;

namespace SQL2DB.Language.Queries.Conditions;

/// <summary>
/// A conjunction: it holds when all its relations hold.
/// </summary>
public class AllCondition : Bucket, ISearchArgumentSource
{
	private readonly List<Bucket> _relations;

	public AllCondition(IEnumerable<Bucket>? relations)
	{
		_relations = relations?.ToList() ?? new List<Bucket>();
	}

	public AllCondition(AllCondition condition) : this(condition.Relations)
	{
	}

	public IEnumerable<Bucket> Relations => _relations;

	public override bool IsConstant => _relations.All(r => r.IsConstant);

	public void AddRelation(Bucket relation)
	{
		_relations.Add(relation);
	}

	/// <summary>
	/// A conjunction adds its relations, so the result stays flat; null adds nothing.
	/// </summary>
	public void AddCondition(Bucket? condition)
	{
		if (condition is AllCondition all)
		{
			_relations.AddRange(all.Relations);
		}
		else if (condition != null)
		{
			_relations.Add(condition);
		}
	}

	public IEnumerable<ISearchArgument> QuerySearchArguments() => _relations.OfType<ISearchArgumentSource>().SelectMany(s => s.QuerySearchArguments());

	public override string GetReparseableString() => _relations.Select(r => "(" + r.GetReparseableString() + ")").ToSeparatorList(" AND ");
}
