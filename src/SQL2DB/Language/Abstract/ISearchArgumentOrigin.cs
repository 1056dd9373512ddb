using SQL2DB.LogicalSchema;

namespace SQL2DB.Language.Abstract;

/// <summary>
/// A relation that search arguments are taken from; once a key lookup covers it, it need not be
/// tested again.
/// </summary>
public interface ISearchArgumentOrigin
{
	bool IsCovered { get; }

	void SetConveredByKeyArgument(ISearchArgument argument);
}
