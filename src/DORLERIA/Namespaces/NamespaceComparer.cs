using System.Collections.Generic;
using System.Linq;
using DORLERIA.Changes;
using DORLERIA.Extensions;
using DORLERIA.Namespaces.Strategies;

namespace DORLERIA.Namespaces;

//======================================
// Compares two change trees by name and yields the change set that, written over the first,
// gives the second. The strategy decides what happens to an item both trees hold.
//======================================
public class NamespaceComparer
{
    /// <summary>
    /// The default strategy replaces directories whole and resolves conflicts by change time.
    /// </summary>
    public NamespaceComparerStrategy Strategy { get; set; } = new DefaultNamespaceComparerStrategy();

    /// <summary>
    /// The changes that turn target into source, under the source's header: what only the source
    /// holds is copied, a source tombstone deletes, and an item both hold goes by the strategy.
    /// An item left as it is stays in the result as a path element (kind any) without children;
    /// a directory merged with its counterpart keeps its kind and holds the differences below it.
    /// </summary>
    public ChangeSet Difference(ChangeSet target, ChangeSet source)
    {
        var root = new NamespaceNode((INamespaceIO)null);
        return source.CloneHeader().WithElements(Compare(root, root, target.Elements, source.Elements));
    }

    private IEnumerable<Change> Compare(INamespaceNode tparent, INamespaceNode sparent, IEnumerable<Change> target, IEnumerable<Change> source)
    {
        // What only the target holds is not named by the source and stays as it is.
        var tmap = target.Where(c => c.Kind != Template.delete).GroupBy(c => c.Name).ToDictionary(g => g.Key, g => g.Last());
        var result = new List<Change>();

        foreach (var s in source)
        {
            tmap.TryGetValue(s.Name, out var t);

            if (s.Kind == Template.delete)
            {
                // A source tombstone deletes the target's item, unless the strategy turns the
                // delete into a pass (or into nothing when the target holds no such item).
                var tnode = t == null ? (INamespaceNode)new NullNamespaceNode() : new NamespaceNode(tparent, t);
                var action = Strategy.ConvertAction(NamespaceComparerActionCode.delete, new NamespaceNode(sparent, s), tnode);
                result.Add(new Change(s.Name, action == NamespaceComparerActionCode.delete ? Template.delete : Template.any));
            }
            else
            {
                result.Add(t == null ? s.Clone(int.MaxValue) : CompareItem(tparent, sparent, t, s));
            }
        }

        return result;
    }

    private Change CompareItem(INamespaceNode tparent, INamespaceNode sparent, Change t, Change s)
    {
        var tnode = new NamespaceNode(tparent, t);
        var snode = new NamespaceNode(sparent, s);

        if (s.Kind.IsContainer() && s.Kind == t.Kind && Strategy.MergeDirectories)
        {
            var elements = Compare(tnode, snode, t.Elements, s.Elements).ToList();
            return elements.All(e => e.Kind == Template.any)
                ? new Change(s.Name, Template.any)
                : new Change(s.Name, s.R).WithElements(elements);
        }

        var action = Strategy.ConvertAction(Strategy.ResolveConflict(s.R, t.R), snode, tnode);

        switch (action)
        {
            case NamespaceComparerActionCode.replace:
            case NamespaceComparerActionCode.update:
                return s.Clone(int.MaxValue);

            case NamespaceComparerActionCode.delete:
                return new Change(s.Name, Template.delete);

            default:
                return new Change(s.Name, Template.any);
        }
    }
}
