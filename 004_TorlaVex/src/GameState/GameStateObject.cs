using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TorlaVex.Misc;

namespace TorlaVex.GameState
{
    /// <summary>
    /// Base game screen whose public entry points each run the matching overridable step under
    /// stateLock, so loading, updating and drawing of one screen never overlap.
    /// </summary>
    public class GameStateObject
    {
        //Protected so that all GameStateObjects can access
        //the parent STGame
        protected STGame game;

        //Encapsulated since GSOs should never change their state
        private InternalState state;
        
        private enum InternalState { Loading, Unloading, Running }

        private ThreadLock stateLock;


        #region Constructors

        //Creation of a new GSO should still call the base constructor
        //even if overridden
        public GameStateObject(STGame game)
        {
            this.game = game;
            this.stateLock = new ThreadLock();
        }

        #endregion

        #region Methods
        
        //These calls, we don't want overriding
        public void Load(ref STContentManager content)
        {
            // The lock is not released if LoadState throws; the same holds for every wrapper
            // below.
            this.stateLock.Lock();
            this.LoadState(ref content);
            this.stateLock.Unlock();
        }

        public void Unload(ref STContentManager content)
        {
            this.stateLock.Lock();
            this.UnloadState(ref content);
            this.stateLock.Unlock();
        }

        public void Initialise()
        {
            this.stateLock.Lock();
            this.InitialiseState();
            this.stateLock.Unlock();
        }

        public void Update(GameTime time, float timeStep)
        {
            this.stateLock.Lock();
            this.UpdateState(time, timeStep);
            this.stateLock.Unlock();
        }

        public void Draw(GameTime time, float timeStep)
        {
            this.stateLock.Lock();
            this.DrawState(time, timeStep);
            this.stateLock.Unlock();
        }

        public void Draw2D(GameTime time, float timeStep)
        {
            this.stateLock.Lock();
            this.Draw2DState(time, timeStep);
            this.stateLock.Unlock();
        }

        //Finally, these our the ones we can change!
        public virtual void LoadState(ref STContentManager content)
        {
            //Load content
        }

        public virtual void UnloadState(ref STContentManager content)
        {
            //Unload
        }

        public virtual void InitialiseState()
        {
            //Initialise things here
        }

        public virtual void UpdateState(GameTime time, float timeStep)
        {
            //Update
        }

        public virtual void DrawState(GameTime time, float timeStep)
        {
            //Draw 3D
        }

        public virtual void Draw2DState(GameTime time, float timeStep)
        {
            //Draw 2D
        }

        #endregion
    }
}
