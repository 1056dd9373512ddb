/*
 * Orders the nodes of a directed graph so that, for an acyclic graph, each node comes before the
 * nodes its edges point to. It does this by taking successive powers of the adjacency matrix and
 * collecting nodes as their rows become empty. A cycle is either logged and tolerated or raised as
 * an exception, depending on RelaxedCycleHandling.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Common
{
    public class DependencyGraph : Graph<object>
    {
        /// <summary>
        /// When true, a cycle is logged and the remaining nodes are appended in the order
        /// NonEmptyRows yields them. When false, GetReleaseOrder throws instead.
        /// </summary>
        public bool RelaxedCycleHandling = true;

        public DependencyGraph()
        {
        }

        public override string ToString() => GetType().Name;

        [Conditional("VERBOSE")]
        private void Trace(string message)
        {
            Log.Debug("[{0,-30}] {1}", this, message);
        }

        /// <summary>
        /// Row i of the k-th power is empty when no walk of k edges starts at node i. So round one
        /// collects nodes with no outgoing edges, round two collects nodes whose longest path has
        /// one edge, and so on. In an acyclic graph the non-empty count falls every round. An
        /// unchanged count, including every node having an edge in round one, means a cycle. For
        /// edges A→B→C the rounds give C, B, A, which is reversed to A, B, C.
        /// </summary>
        public IEnumerable<object> GetReleaseOrder()
        {
            var n = NodeCount;
            if (0 < n)
            {
                var m = new SparseMatrix<int>(n, n);
                for (var i = 0; i < n; i++)
                {
                    if (_edges.TryGetValue(i, out var e))
                    {
                        foreach (var a in e)
                        {
                            m.Set(i, a, 1);
                        }
                    }
                }
                var r = new List<int>();
                var set = new HashSet<int>();
                var acc = m;
                var n0 = n;
                // Capped at 30 rounds; nodes still on longer chains at that point are not added to
                // the result, and the warning below reports this.
                for (var k = 0; k < 30; k++)
                {
                    foreach (var i in acc.EmptyRows)
                    {
                        if (set.Add(i))
                        {
                            r.Add(i);
                        }
                    }
                    var n1 = acc.NumberOfNonEmptyRows;
                    if (n1 == 0) break;
                    if (n0 == n1)
                    {
                        if (RelaxedCycleHandling)
                        {
                            foreach (var i in acc.NonEmptyRows)
                            {
                                if (set.Add(i))
                                {
                                    r.Add(i);
                                }
                            }
                            Log.Warning("E2218-09: [{0}] a cycle was found, just emit remainder.", this);
                            break;
                        }
                        throw new InvalidOperationException("E2218-10: dependency-graph [" + ToString() + "] is cyclic.");
                    }
                    n0 = n1;
                    acc = _mmul.Multiply(acc, m);
                }
                if (0 < acc.NumberOfNonEmptyRows)
                {
                    Log.Warning("W2955-14: release order computation exceeded the limit number of cycles.");
                }
                r.Reverse();
                // The query is deferred, so _nodes is read only when the caller enumerates the
                // result.
                return from e in r select _nodes[e];
            }
            return Array.Empty<object>();
        }

        /// <summary>
        /// Uses ordinary integer sum and product, so the entries count walks; only whether a row is
        /// empty is used.
        /// </summary>
        private static readonly SparseMatrixMultiply<int> _mmul = new SparseMatrixMultiply<int>((x, y) => x + y, (x, y) => x * y);

        public bool ContainsNode(object node) => _nodes.Contains(node);
    }
}
