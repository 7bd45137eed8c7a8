namespace TorlaVex.PathFinding
{
    /// <summary>
    /// Base class for all pathing implementations. Path creates an interface
    /// linking the ability to traverse, complete, set a goal and start pathfinding.
    /// </summary>
    public class Path
    {
        #region Data

        protected IPathNode start, goal;
        protected Heuristic heuristic;

        #endregion

        #region Delegates

        /// <summary>
        /// Returns an integer estimate of the cost from searchNode to goalNode.
        /// </summary>
        public delegate int Heuristic(ref IPathNode searchNode, ref IPathNode goalNode);

        #endregion

        #region Constructor

        public Path(Heuristic heuristic)
        {
            this.heuristic = heuristic;
        }

        #endregion

        #region Public functions
        /// <summary>
        /// Starts the pathfinding
        /// </summary>
        public void Start(IPathNode start, IPathNode goal)
        {
            Start(start, goal, false);
        }

        /// <summary>
        /// Start overload to indicate the goal nodes should be cached. This means the pathfinding will only call the
        /// needs goal function for a new goal only 
        /// </summary>
        public virtual void Start(IPathNode start, IPathNode goal, bool cacheGoalNodes)
        {
            this.start = start;
            this.goal = goal;
        }

        /// <summary>
        /// A single turn in the pathing. Reduces expensive taks which otherwise
        /// could unfairily reduce framerate
        /// </summary>
        public virtual void Step()
        {

        }

        #endregion
        #region Properties

        public bool Complete
        {
            get;
            protected set;
        }

        public bool GoalFound
        {
            get;
            protected set;
        }
       
        public int SearchSteps
        {
            get;
            protected set;
        }

        /// <summary>
        /// Never read by this class.
        /// </summary>
        public int MaxSearchSteps
        {
            get;
            set;
        }

        public object Tag
        {
            get;
            set;
        }

        #endregion
    }
}
