/*
 * Ordered run of condition elements that appeared within one pair of parentheses.
 */
namespace Communication.Server.DAV.Conditions.Elements;

public class SimpleConditionList: ConditionList
{
    public SimpleConditionList(ConditionListElement e)
    {
        _elements.Add(e);
    }

    public SimpleConditionList Extend(ConditionListElement e)
    {
        _elements.Add(e);
        return this;
    }
}
