/*
 * Top-level list bound to a resource state token, holding the simple lists that follow it.
 */
namespace Communication.Server.DAV.Conditions.Elements;

using System.Collections.Generic;
using Common;

public sealed class TaggedList: TopLevelList
{
    public StateToken Resource { get; private set; }

    /// <summary>
    /// Not set by any code in this file; it can be assigned after parsing.
    /// </summary>
    public string[] Path { get; set; }

    public TaggedList(StateToken resource)
    {
        Resource = resource;
    }

    /// <summary>
    /// Takes the NoTagList's simple lists as direct children, so the TaggedList itself holds them.
    /// </summary>
    public TaggedList Extend(NoTagList e)
    {
        _elements.AddRange(e.Elements);
        return this;
    }

    public override string ToString() => Resource?.ToString() + " " + base.ToString();
}
