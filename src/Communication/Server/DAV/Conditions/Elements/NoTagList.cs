/*
 * Top-level list whose children are SimpleConditionLists, with no resource tag.
 */
namespace Communication.Server.DAV.Conditions.Elements;

public sealed class NoTagList: TopLevelList
{
    internal NoTagList(SimpleConditionList list)
    {
        _elements.Add(list);
    }

    /// <summary>
    /// Copies the other list's children in beside this list's own, rather than nesting the other
    /// list inside it.
    /// </summary>
    internal NoTagList Extend(NoTagList other)
    {
        _elements.AddRange(other.Elements);
        return this;
    }
}
