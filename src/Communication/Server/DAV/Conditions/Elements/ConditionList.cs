/*
 * Base of the list nodes in a condition tree. Children live in the protected _elements list, which
 * subclasses fill in their constructors and Extend methods.
 */
namespace Communication.Server.DAV.Conditions.Elements;

using System.Collections.Generic;
using System.Linq;
using System.Text;
using Conditions;

public abstract class ConditionList: ConditionListElement
{
    public IEnumerable<ConditionElement> Elements => _elements;

    public bool IsEmpty => !_elements.Any();

    /// <summary>
    /// Starts empty and is never replaced, so Elements and IsEmpty are never null.
    /// </summary>
    protected List<ConditionElement> _elements = [];

    /// <summary>
    /// Indents by one space per depth level and puts each child on its own line, recursing with
    /// depth + 1.
    /// </summary>
    public override string ToDebugString(int depth = 0)
    {
        var prefix = new string(' ', depth);
        var sb = new StringBuilder();
        sb.Append(prefix + "[" + this + "]");
        foreach (var e in Elements)
        {
            sb.AppendLine();
            sb.Append(e.ToDebugString(depth + 1));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Flattens nested lists depth-first and yields only non-list leaves. For example, a NoTagList
    /// holding one SimpleConditionList of [StateToken, EntityTag] yields StateToken and then
    /// EntityTag.
    /// </summary>
    public IEnumerable<ConditionElement> GetAll()
    {
        foreach (var e in _elements)
        {
            if (e is ConditionList list)
            {
                foreach (var e2 in list.GetAll())
                {
                    yield return e2;
                }
                continue;
            }
            yield return e;
        }
    }
}
