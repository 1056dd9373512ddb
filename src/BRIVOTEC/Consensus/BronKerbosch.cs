/*
 * Finds maximal cliques in a graph held as a square adjacency matrix, by Bron–Kerbosch recursion
 * without pivoting, and can merge the largest ones. GetCliques seeds the recursion with every row
 * index as a candidate, and GetCliqueRelaxed sorts the lazily produced cliques by size and unions
 * those tied for largest.
 */
using System.Collections.Generic;
using System.Linq;
using Common;

namespace BRIVOTEC.Consensus
{
	public class BronKerbosch
	{
		private class NodeSet : HashSet<int>
		{
			public NodeSet()
			{
			}

			public NodeSet(IEnumerable<int> nodes)
				: base(nodes)
			{
			}
		}

		public static IEnumerable<HashSet<int>> GetCliques(SparseMatrix<int> graph)
		{
			NodeSet r = new NodeSet();
			IEnumerable<int> nodes = Enumerable.Range(0, graph.RowCount);
			NodeSet p = new NodeSet(nodes);
			NodeSet x = new NodeSet();
			return GetCliquesRecurse(graph, r, p, x);
		}

		public static HashSet<int> GetCliqueRelaxed(SparseMatrix<int> graph)
		{
			HashSet<int> mx = null;
			int mxCount = 0;
			foreach (HashSet<int> item in from c in GetCliques(graph)
				orderby c.Count descending
				select c)
			{
				if (mx == null)
				{
					mx = item;
					mxCount = item.Count;
				}
				else if (item.Count == mxCount)
				{
					// Cliques {0,1,2} and {2,3,4} both have size 3, so the result becomes
					// {0,1,2,3,4}, and the next, smaller clique ends the loop.
					mx = new HashSet<int>(mx.Union(item));
				}
				else
				{
					break;
				}
			}
			return mx;
		}

		private static IEnumerable<HashSet<int>> GetCliquesRecurse(SparseMatrix<int> graph, IEnumerable<int> r, HashSet<int> p, HashSet<int> x)
		{
			if (!p.Any() && !x.Any())
			{
				yield return new NodeSet(r);
			}
			// A copy is iterated because p shrinks inside the loop, and moving v from p to x stops
			// later branches from reporting cliques that contain v again.
			foreach (int v in new NodeSet(p))
			{
				IEnumerable<int> rv = r.Concat(new int[1] { v });
				NodeSet pv = new NodeSet(p.Intersect(GetDirectNeighbours(graph, v)));
				NodeSet xv = new NodeSet(x.Intersect(GetDirectNeighbours(graph, v)));
				foreach (HashSet<int> c in GetCliquesRecurse(graph, rv, pv, xv))
				{
					yield return c;
				}
				p.Remove(v);
				x.Add(v);
			}
		}

		private static IEnumerable<int> GetDirectNeighbours(SparseMatrix<int> graph, int v)
		{
			int count = graph.RowCount;
			for (int i = 0; i < count; i++)
			{
				if (i != v && graph.Get(v, i) != 0)
				{
					yield return i;
				}
			}
		}
	}
}
