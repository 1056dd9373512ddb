using System.Collections;
using System.Collections.Generic;

namespace Common
{
    /// <summary>
    /// Represents unweighted oriented graph. 
    /// </summary>
    /// <typeparam name="T">Any type, represents graph nodes. Node can be reference to
    /// any object. If object does not have a proper operator== semantics, it 
    /// will not work as uniquified graph node, however graph metrics can still be ok
    /// in case object references are being recorded instead.</typeparam>
    public class Graph<T>
    {
        /// <summary>
        /// Immutable access to the node count. 
        /// </summary>
        public int NodeCount => _nodes.Count;

        /// <summary>
        /// Enumerates nodes.
        /// </summary>
        /// <returns>Nodes collection.</returns>
        public IEnumerable<T> GetNodes() => _nodes;

        /// <summary>
        /// Enumerates immediate successors of a node.
        /// </summary>
        /// <param name="node">Starting node <see cref="T"/>.</param>
        /// <returns>Collection of node successors (that can be reached in one step).</returns>
        public IEnumerable<T> GetSuccessors ( T node )
        {
            // Throws KeyNotFoundException for a node that was never added.
            var fromindex = _index[node];
            if(_edges.TryGetValue(fromindex, out var indexlist))
            {
                foreach ( var tringindex in indexlist )
                    yield return _nodes[tringindex];
            }
        }

        /// <summary>
        /// Adds new node.
        /// </summary>
        /// <param name="node">New node <see cref="T"/>.</param>
        /// <returns>Node index.</returns>
        public int AddNode(T node)
        {
            // Duplicates return the existing index, so indexes are dense, start at 0 and are
            // stable.
            var index = -1;
            if(!_index.TryGetValue(node, out index))
            {
                index = _nodes.Count;
                _nodes.Add(node);
                _index[node] = index;
            }
            return index;
        }

        /// <summary>
        /// Tries to find a node index.
        /// </summary>
        /// <param name="node">Node <see cref="T"/>.</param>
        /// <param name="result">Output: resulting node index.</param>
        /// <returns>True if node index was found, false otherwise.</returns>
        public bool TryGetIndex ( T node, out int result )
        {
            return _index.TryGetValue(node, out result);
        }

        /// <summary>
        /// Adds an edge between 2 nodes.
        /// </summary>
        /// <param name="from">Source node index.</param>
        /// <param name="to">Target node index.</param>
        public void AddEdgeIndex(int from, int to)
        {
            // Indexes are not checked against the node list; repeated edges collapse because each
            // list is a set.
            if(!_edges.TryGetValue(from, out var hash))
            {
                _edges.Add(from, hash=new IndexList());
            }
            hash.Add(to);
        }

        /// <summary>
        /// Adds an ede between 2 nodes.
        /// </summary>
        /// <param name="from">Source node <see cref="T"/>.</param>
        /// <param name="to">Target node <see cref="T"/>.</param>
        public void AddEdge(T from, T to)
        {
            // Both ends are added if new, so an edge can create its nodes.
            var fromindex = AddNode(from);
            var tringindex = AddNode(to);
            AddEdgeIndex(fromindex, tringindex);
        }

        /// <summary>
        /// Indexed nodes.
        /// </summary>
        protected readonly List<T>             _nodes = new List<T>();
        
        /// <summary>
        /// Node index by node.
        /// </summary>
        protected readonly Dictionary<T,int>   _index = new Dictionary<T,int>();
        
        /// <summary>
        /// Edge collections: from index to index.
        /// </summary>
        protected readonly Dictionary<int, IndexList>    _edges  = new Dictionary<int, IndexList>();
        
        /// <summary>
        /// Edge index collections list.
        /// </summary>
        protected class IndexList : HashSet<int> { }
    }
}
