using System;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    /// <summary>
    /// Values kept under paths of name segments. Setting a value creates the nodes along its path;
    /// setting null removes the value, and nodes left without value and children are dropped.
    /// A null path means the root.
    /// </summary>
    public class Tree<T> where T : class
    {
        private class Node
        {
            public T Value;
            public readonly Dictionary<string, Node> Children = new Dictionary<string, Node>();
        }

        private readonly Node _root = new Node();

        public Tree()
        {
        }

        public T Get(IEnumerable<string> path) => Find(path)?.Value;

        public void Set(IEnumerable<string> path, T value)
        {
            var segments = (path ?? Enumerable.Empty<string>()).ToArray();
            if (value == null)
            {
                var trail = Trail(segments);
                if (trail.Count <= segments.Length)
                    return;
                trail[segments.Length].Value = null;
                Prune(trail, segments);
                return;
            }
            var node = _root;
            foreach (var name in segments)
            {
                if (!node.Children.TryGetValue(name, out var child))
                    node.Children[name] = child = new Node();
                node = child;
            }
            node.Value = value;
        }

        /// <summary>
        /// Removes the node at the path with all its descendants.
        /// </summary>
        public void Remove(IEnumerable<string> path)
        {
            var segments = (path ?? Enumerable.Empty<string>()).ToArray();
            var trail = Trail(segments);
            if (trail.Count <= segments.Length)
                return;
            if (segments.Length == 0)
            {
                _root.Value = null;
                _root.Children.Clear();
                return;
            }
            trail[segments.Length - 1].Children.Remove(segments[segments.Length - 1]);
            Prune(trail, segments.Take(segments.Length - 1).ToArray());
        }

        /// <summary>
        /// Removes all values at and below the path.
        /// </summary>
        public void Clear(IEnumerable<string> path) => Remove(path);

        /// <summary>
        /// Values at and below the path.
        /// </summary>
        public IEnumerable<T> All(IEnumerable<string> path = null) => AllResults(path).Select(r => r.Value);

        /// <summary>
        /// Nodes with a value at and below the path.
        /// </summary>
        public IEnumerable<TreeResult<T>> AllResults(IEnumerable<string> path) => SelfAndDescendants(path).Where(r => r.Value != null);

        /// <summary>
        /// The node at the path and all nodes below it, values or not.
        /// </summary>
        public IEnumerable<TreeResult<T>> SelfAndDescendants(IEnumerable<string> path)
        {
            var segments = (path ?? Enumerable.Empty<string>()).ToArray();
            var node = Find(segments);
            return node == null ? Enumerable.Empty<TreeResult<T>>() : Walk(segments, node);
        }

        /// <summary>
        /// The direct children of the node at the path, values or not.
        /// </summary>
        public IEnumerable<TreeResult<T>> Children(IEnumerable<string> path)
        {
            var segments = (path ?? Enumerable.Empty<string>()).ToArray();
            var node = Find(segments);
            if (node == null)
                return Enumerable.Empty<TreeResult<T>>();
            return node.Children.Select(c => new TreeResult<T>(segments.Concat(new[] { c.Key }).ToArray(), c.Value.Value)).ToList();
        }

        /// <summary>
        /// The existing nodes from the root down the path, values or not.
        /// </summary>
        public IEnumerable<TreeResult<T>> AllAlong(IEnumerable<string> path)
        {
            var segments = (path ?? Enumerable.Empty<string>()).ToArray();
            return Trail(segments).Select((n, depth) => new TreeResult<T>(segments.Take(depth).ToArray(), n.Value)).ToList();
        }

        /// <summary>
        /// The existing nodes from the root down the path, values or not (the root is always one).
        /// </summary>
        public IEnumerable<TreeResult<T>> GetResultsAlong(IEnumerable<string> path) => AllAlong(path);

        /// <summary>
        /// The values from the root down the path.
        /// </summary>
        public IEnumerable<T> AllAlongPresent(IEnumerable<string> path) => GetResultsAlong(path).Where(r => r.Value != null).Select(r => r.Value);

        /// <summary>
        /// Calls the action for each value from the root down the path with its depth.
        /// </summary>
        public void ForAllAlong(IEnumerable<string> path, Action<int, T> action)
        {
            foreach (var r in GetResultsAlong(path).Where(r => r.Value != null))
                action(r.Path.Length, r.Value);
        }

        private Node Find(IEnumerable<string> path)
        {
            var node = _root;
            foreach (var name in path ?? Enumerable.Empty<string>())
                if (!node.Children.TryGetValue(name, out node))
                    return null;
            return node;
        }

        private List<Node> Trail(string[] segments)
        {
            var trail = new List<Node> { _root };
            var node = _root;
            foreach (var name in segments)
            {
                if (!node.Children.TryGetValue(name, out node))
                    break;
                trail.Add(node);
            }
            return trail;
        }

        // Drops the nodes at the end of the trail that hold neither a value nor children.
        private static void Prune(List<Node> trail, string[] segments)
        {
            for (int i = segments.Length; i > 0; i--)
            {
                var node = trail[i];
                if (node.Value != null || node.Children.Count > 0)
                    return;
                trail[i - 1].Children.Remove(segments[i - 1]);
            }
        }

        private static IEnumerable<TreeResult<T>> Walk(string[] path, Node node)
        {
            var result = new List<TreeResult<T>> { new TreeResult<T>(path, node.Value) };
            foreach (var c in node.Children)
                result.AddRange(Walk(path.Concat(new[] { c.Key }).ToArray(), c.Value));
            return result;
        }
    }
}
