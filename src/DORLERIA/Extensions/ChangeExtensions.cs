using DORLERIA.Changes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORLERIA.Extensions
{
    public static class ChangeExtensions
    {
        /// <summary>
        /// Wraps the change in one change of the given kind per path element, the first element
        /// outermost.
        /// </summary>
        public static Change PrependPath(this Change change, IEnumerable<String> path, Template kind = Template.any)
        {
            foreach (var name in (path ?? Enumerable.Empty<String>()).Reverse())
            {
                change = new Change(name, kind).WithElement(change);
            }
            return change;
        }

        public static Change PrependPath(this Change change, String name, Template kind = Template.any)
        {
            return change.PrependPath(new[] { name }, kind);
        }

        /// <summary>
        /// A copy of the header whose elements are moved below the path.
        /// </summary>
        public static ChangeSet PrependPath(this ChangeSet cset, IEnumerable<String> path, Template kind = Template.any)
        {
            var names = (path ?? Enumerable.Empty<String>()).ToArray();
            if (names.Length == 0)
            {
                return cset;
            }
            var top = ChangeSetFactory.Any(names[0], kind);
            var inner = top;
            foreach (var name in names.Skip(1))
            {
                var next = new Change(name, kind);
                inner.AddElement(next);
                inner = next;
            }
            inner.WithElements(cset.Elements);
            return cset.CloneHeader().WithElement(top);
        }

        public static Change WithElements(this Change change, IEnumerable<Change> elements)
        {
            foreach (var e in elements ?? Enumerable.Empty<Change>())
            {
                change.AddElement(e);
            }
            return change;
        }

        /// <summary>
        /// A copy holding the changes the predicate keeps, each with its kept children. With
        /// noChildren a kept "any" change whose children were all dropped is dropped as well.
        /// </summary>
        public static ChangeSet Filter(this ChangeSet cset, Func<ChangeSetFilterArgs, Boolean> predicate, Boolean noChildren = false)
        {
            var filtration = new ChangeFiltration();
            filtration.OnFilterBefore += (s, e) => { if (!predicate(e)) e.Change = null; };
            if (noChildren)
            {
                filtration.OnFilterAfter += (s, e) => { if (e.Change.Kind == Template.any && !e.Change.Elements.Any()) e.Change = null; };
            }
            return filtration.Copy(cset);
        }

        /// <summary>
        /// Number of changes in the tree.
        /// </summary>
        public static Int32 TotalCount(this IChangeContainer container)
        {
            return container.Elements.Sum(e => 1 + e.TotalCount());
        }

        /// <summary>
        /// The stream contents of the changes in the tree, in tree order.
        /// </summary>
        public static IEnumerable<IStreamContent> ExtractStreamContents(this IChangeContainer container)
        {
            return container.Elements.SelectMany(e => (e.Content is IStreamContent sc ? new[] { sc } : new IStreamContent[0]).Concat(e.ExtractStreamContents()));
        }

        /// <summary>
        /// With pendingonly, true while a write of the tree's directed contents is still pending;
        /// otherwise true when any of them has a write to commit.
        /// </summary>
        public static Boolean HasPendingWrites(this IChangeContainer container, Boolean pendingonly)
        {
            return container.ExtractStreamContents().OfType<DORLERIA.Content.Streams.DirectedStreamContent>()
                .Any(sc => sc.PendingWrite != null && (!pendingonly || sc.PendingWrite.IsPending));
        }

        /// <summary>
        /// The change at the path below the container (a slash separated path or its names); null
        /// when there is none.
        /// </summary>
        public static Change ExtractChange(this IChangeContainer container, IEnumerable<String> path)
        {
            Change result = null;
            foreach (var name in path)
            {
                result = container?.Elements.FirstOrDefault(e => e.Name == name);
                container = result;
            }
            return result;
        }

        public static Change ExtractChange(this IChangeContainer container, String path) => container.ExtractChange(Common.PathBuilder.Parse(path));

        /// <summary>
        /// The elements below the change at path, under the change set's header; empty when the
        /// path holds no change.
        /// </summary>
        public static ChangeSet FilterPath(this ChangeSet cset, IEnumerable<String> path)
        {
            IChangeContainer container = cset;
            foreach (var name in path)
            {
                container = container?.Elements.FirstOrDefault(e => e.Name == name);
            }
            return cset.CloneHeader().WithElements(container?.Elements ?? Enumerable.Empty<Change>());
        }

        /// <summary>
        /// The names down the chain of containers that hold exactly one change each, above the
        /// first change that is no such container.
        /// </summary>
        public static IEnumerable<String> GetCommonPrefixPath(this ChangeSet cset)
        {
            var result = new List<String>();
            IChangeContainer container = cset;
            while (container.Elements.Count() == 1 && container.Elements.Single().Elements.Any())
            {
                var single = container.Elements.Single();
                result.Add(single.Name);
                container = single;
            }
            return result;
        }

        public static IChangeContainer WithElement(this IChangeContainer container, Change change)
        {
            container.AddElement(change);
            return container;
        }

        public static IChangeContainer WithElements(this IChangeContainer container, IEnumerable<Change> changes)
        {
            foreach (var c in changes ?? Enumerable.Empty<Change>())
            {
                container.AddElement(c);
            }
            return container;
        }

        /// <summary>
        /// Binds a change set, or the stream content of a change, to the repository that holds it.
        /// </summary>
        public static IChangeContainer WithRepository(this IChangeContainer container, object repository)
        {
            if (container is ChangeSet cset)
            {
                cset.Repository = repository;
            }
            else if (container is Change change && change.Content is IStreamContent content)
            {
                content.WithRepository(repository);
            }
            return container;
        }

        /// <summary>
        /// Binds the change set to the first of the given repositories, the one its stream contents
        /// are read from; with none the set keeps its own.
        /// </summary>
        public static ChangeSet WithRepositories(this ChangeSet cset, IEnumerable<Object> repositories)
        {
            var first = repositories?.FirstOrDefault();
            return first == null ? cset : cset.WithRepository(first);
        }

        /// <summary>
        /// One line per change, indented by its depth, with its kind, times and content.
        /// </summary>
        public static String ToDebugString(this Change change, Int32 depth)
        {
            var result = new System.Text.StringBuilder();
            result.Append(new String(' ', depth)).Append(change.Name).Append(" [").Append(change.Kind).Append("] ")
                .Append(change.Incarnation?.ToString("O")).Append(' ').Append(change.ChangeTime?.ToString("O")).Append(' ').Append(change.Content);
            foreach (var e in change.Elements)
            {
                result.AppendLine().Append(e.ToDebugString(depth + 1));
            }
            return result.ToString();
        }
    }
}
