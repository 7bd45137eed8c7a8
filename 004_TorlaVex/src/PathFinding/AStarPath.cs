/*
 * Runs an incremental A* search over IPathNode graphs, one expansion per Step call after Start.
 * Each node is wrapped in a pooled PathNodeWrapper, stored in nodes under its NodeID, holding cost
 * so far, estimate, parent link and closed and goal-route flags. The open list is a BinaryHeap of
 * NodeIDs ordered by CompareNodes, which reads the wrappers through nodes. The heuristic serves
 * both as the estimate to the goal and as the step cost between a node and its parent, and a node
 * whose estimate is 0 counts as the goal. GetPath follows parent links back to the start.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using TorlaVex.Collections;
#endregion
namespace TorlaVex.PathFinding {
    /// <summary>
    /// 
    /// </summary>
    public class AStarPath : Path {
        /// <summary>
        /// GoalFound marks a node known to lie on a route to the cached goal; it survives between
        /// searches only while wrappers are kept.
        /// </summary>
        private class PathNodeWrapper{
            public IPathNode Node;
            public int Cost;
            public int HeuristicValue;
            public PathNodeWrapper Parent;
            public bool Closed;
            public bool GoalFound;
        }
        /// <summary>
        /// Node being expanded, and after a successful search the goal node whose parent chain
        /// forms the path.
        /// </summary>
        private PathNodeWrapper currentNode;
        private List<IPathNode> expandedNodes;
        private Dictionary<int, PathNodeWrapper> nodes;
        private BinaryHeap<int> openNodes;
        /// <summary>
        /// Wrappers handed back by Start and Clear; WrapPathNode takes from here before allocating.
        /// </summary>
        private Queue<PathNodeWrapper> wrapperPool;
        private bool cacheGoalNodes;
        /// <summary>
        /// 
        /// </summary>
        public int MaxCost { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public bool MaxCostReached { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public int OpenListCount {
            get { return openNodes.Count; }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="heuristic"></param>
        public AStarPath(Heuristic heuristic) : base(heuristic) {
            // Complete starts true so Step does nothing until Start has run.
            Complete = true;
            MaxSearchSteps = int.MaxValue;
            MaxCost = int.MaxValue;
            wrapperPool = new Queue<PathNodeWrapper>();
            nodes = new Dictionary<int, PathNodeWrapper>();
            openNodes = new BinaryHeap<int>(CompareNodes);
            expandedNodes = new List<IPathNode>();
        }

        /// <summary>
        /// Orders by Cost + HeuristicValue, ties returning 0: cost 4 with estimate 6 (total 10)
        /// ranks after cost 7 with estimate 2 (total 9). Both IDs must be present in nodes.
        /// </summary>
        private int CompareNodes(int node1ID, int node2ID) {
            PathNodeWrapper node1 = nodes[node1ID];
            PathNodeWrapper node2 = nodes[node2ID];
            int node1Total = node1.Cost + node1.HeuristicValue;
            int node2Total = node2.Cost + node2.HeuristicValue;
            if (node1Total < node2Total) return -1;
            else if (node1Total > node2Total) return 1;
            else return 0;
        }

        private PathNodeWrapper WrapPathNode(IPathNode node) {
            PathNodeWrapper wrapper;
            if (wrapperPool.Count > 0)
                wrapper = wrapperPool.Dequeue();
            else
                wrapper = new PathNodeWrapper();
            // Every field is reset because a pooled wrapper still carries its last search's
            // values; nodes.Add throws on a NodeID already present, so callers go through
            // GetPathNodeWrapper.
            wrapper.Node = node;
            wrapper.Parent = null;
            wrapper.HeuristicValue = 0;
            wrapper.Cost = 0;
            wrapper.Closed = false;
            wrapper.GoalFound = false;
            nodes.Add(node.NodeID, wrapper);
            return wrapper;
        }

        private PathNodeWrapper GetPathNodeWrapper(IPathNode node) {
            if (nodes.ContainsKey(node.NodeID))
                return nodes[node.NodeID];
            else
                return WrapPathNode(node);
        }

        private void SetPathToGoalFound() {
            // Marks the ancestors of currentNode, not currentNode itself, and stops at the first
            // one already marked.
            var node = currentNode.Parent;
            while (node != null && node.GoalFound == false) {
                node.GoalFound = true;
                node = node.Parent;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="start">The node to begin the search at.</param>
        /// <param name="goal">The node to search for.</param>
        /// <param name="cacheGoalNodes"></param>
        public override void Start(IPathNode start, IPathNode goal, bool cacheGoalNodes) {
            // Reference comparison with the previous goal; wrappers and their GoalFound marks are
            // kept only when caching is requested and the goal is unchanged, with Closed cleared
            // but Cost and Parent left from the last search.
            bool sameGoal = this.goal == goal;
            this.start = start;
            this.goal = goal;
            this.cacheGoalNodes = cacheGoalNodes;
            SearchSteps = 0;
            MaxCostReached = false;
            openNodes.Clear();
            expandedNodes.Clear();
            if (cacheGoalNodes && sameGoal) {
                foreach (KeyValuePair<int, PathNodeWrapper> wrapper in nodes)
                    wrapper.Value.Closed = false;
            } else {
                // Otherwise every wrapper goes back to the pool and nodes is emptied, so nodes
                // closed with SetNodeAsClosed before Start are forgotten.
                foreach (KeyValuePair<int, PathNodeWrapper> wrapper in nodes)
                    wrapperPool.Enqueue(wrapper.Value);
                nodes.Clear();
            }
            currentNode = GetPathNodeWrapper(start);
            // A start equal to the goal finishes at once with an empty open list and currentNode
            // on the start, so GetPath yields that one node.
            if (start == goal) {
                Complete = true;
                GoalFound = true;
            } else {
                openNodes.Add(currentNode.Node.NodeID);
                Complete = false;
                GoalFound = false;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public override void Step() {
            // If the search is complete return.
            if (Complete) return;
            ++SearchSteps;
            // Expand the current node and inspect all of it's children.
            expandedNodes.Clear();
            currentNode.Node.Expand(this, expandedNodes);
            for (int i = 0; i < expandedNodes.Count; ++i) {
                var childNode = expandedNodes[i];
                // Closed children are skipped even when a cheaper route reaches them; closed nodes
                // are never reopened.
                var childWrapper = GetPathNodeWrapper(childNode);
                // If the child has already been 'closed' ignore it and move to the next child node.
                if (childWrapper.Closed) continue;
                // If the child hasn't already been checked, add it to the open list.
                if (!openNodes.Contains(childNode.NodeID)) {
                    // Calculate the child's heuristic value.
                    childWrapper.HeuristicValue = heuristic(ref childNode, ref goal);
                    childWrapper.Parent = currentNode;
                    // Step cost is the heuristic between child and current node, so Cost sums
                    // these values along the parent chain: current Cost 5 plus 3 to the child
                    // gives 8.
                    childWrapper.Cost = currentNode.Cost + heuristic(ref childNode, ref currentNode.Node);
                    openNodes.Add(childNode.NodeID);
                } else {
                    // If this path is cheaper update the child's parent to be
                    // the current node.
                    int cost = currentNode.Cost + heuristic(ref childNode, ref currentNode.Node);
                    // Reparents only on a strictly lower cost; EnsureItemPosition then lets the
                    // heap move the child to match its smaller total.
                    if (childWrapper.Parent != currentNode && cost < childWrapper.Cost) {
                        childWrapper.Parent = currentNode;
                        childWrapper.Cost = cost;
                        openNodes.EnsureItemPosition(childNode.NodeID);
                    }
                }
            }
            // The expanded node leaves the open list, and the next current node is openNodes[0],
            // the heap's first entry under CompareNodes.
            currentNode.Closed = true;
            openNodes.Remove(currentNode.Node.NodeID);
            if (openNodes.Count > 0)
                currentNode = nodes[openNodes[0]];
            else {
                // An empty open list means no route, whatever the last closed node holds.
                MaxCostReached = false;
                Complete = true;
                GoalFound = false;
                return;
            }
            // The goal test happens when a node becomes current, not when it is first added, and
            // needs the heuristic to return 0 at the goal. Several checks can fire in one step: a
            // goal reached at or above MaxCost sets both GoalFound and MaxCostReached.
            if (currentNode.HeuristicValue == 0) {
                if (cacheGoalNodes) SetPathToGoalFound();
                GoalFound = true;
                Complete = true;
            }
            if (currentNode.Cost >= MaxCost) {
                MaxCostReached = true;
                Complete = true;
            }
            // Hitting MaxSearchSteps without a goal ends the search and clears MaxCostReached even
            // if the cost check just set it.
            if (SearchSteps >= MaxSearchSteps && !GoalFound) {
                MaxCostReached = false;
                Complete = true;
                GoalFound = false;
            }
            // With caching, reaching a node marked by an earlier search for the same goal ends
            // this one early and marks the current route as well.
            if (cacheGoalNodes && currentNode.GoalFound) {
                SetPathToGoalFound();
                GoalFound = true;
                Complete = true;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="node"></param>
        public void SetNodeAsClosed(IPathNode node) {
            // Creates a wrapper if needed, so unvisited nodes can be blocked; call it after Start,
            // which either clears Closed or empties nodes.
            var wrapper = GetPathNodeWrapper(node);
            wrapper.Closed = true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="path"></param>
        public void GetPath(ICollection<IPathNode> path) {
            // Adds from currentNode back to the start, so an ordered collection receives the path
            // goal first; without a goal this is the route to whichever node is current.
            path.Clear();
            var p = currentNode;
            while (p != null) {
                path.Add(p.Node);
                p = p.Parent;
            }
        }

        /// <summary>
        /// Gets the path to a node in the open list.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="index"></param>
        public void GetPath(ICollection<IPathNode> path, int index) {
            path.Clear();
            // index goes straight to the heap's indexer; an index at or past Count leaves path
            // empty.
            if (index >= openNodes.Count) return;
            var p = nodes[openNodes[index]];
            while (p != null) {
                path.Add(p.Node);
                p = p.Parent;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public void Clear() {
            // Pools every wrapper, so the next Start rebuilds all state even for the same goal.
            openNodes.Clear();
            expandedNodes.Clear();
            cacheGoalNodes = false;
            foreach (KeyValuePair<int, PathNodeWrapper> wrapper in nodes)
                wrapperPool.Enqueue(wrapper.Value);
            nodes.Clear();
        }
    }
}
