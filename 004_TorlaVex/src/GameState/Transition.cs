namespace TorlaVex.GameState
{
    /// <summary>
    /// Base transition class which does nothing. This should be overwritten for
    /// different effects.
    /// 
    /// The Transition takes care of updating towards itself.
    /// </summary>
    public class Transition
    {
        /// <summary>
        /// Gets whether the transition is currently happening
        /// </summary>
        public bool Active { get; protected set; }
        
        /// <summary>
        /// Whether the transition has reached its "mid-point".
        /// Once this is true, the next gamestate is forced to draw, on top of
        /// the transition so that the transition animation can begin to
        /// play out from the middle of the transition duration.
        /// </summary>
        public bool ReachedMidPoint { get; protected set; }

        protected STGame game;

        public Transition(STGame game)
        {
            this.game = game;
        }

        /// <summary>
        /// Updates the current state of the transition, animation, or whatever.
        /// </summary>
        /// <param name="timeStep">Elapsed game time in seconds since last update.</param>
        public virtual void Update(float timeStep)
        {
            // The base transition ends on its first Update. It becomes inactive and past its
            // mid-point at once.
            Active = false;
            ReachedMidPoint = true;
        }

        /// <summary>
        /// Starts the transition (from the beginning!)
        /// </summary>
        public virtual void Start()
        {
            Active = true;
            ReachedMidPoint = false;
        }

        /// <summary>
        /// Skips the first half. ReachedMidPoint is true from the start, so the next game state is
        /// drawn immediately.
        /// </summary>
        public virtual void StartFromMidPoint()
        {
            Active = true;
            ReachedMidPoint = true;
        }
    }
}
