/*
 * Search node with an integer ID, expanded given a path and a node collection.
 */
using System.Collections.Generic;

namespace TorlaVex.PathFinding
{
    public interface IPathNode
    {
        void Expand(Path path, ICollection<IPathNode> expandedNodes);
        int NodeID { get; }
    }
}
