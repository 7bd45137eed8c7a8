using System.Threading;
using Microsoft.Xna.Framework;
using TorlaVex.Misc;

namespace TorlaVex.GameState
{
    public class GameStateManager
    {
        /// <summary>
        /// Phases normally run in the declared order and then return to InActive. ChangeState with
        /// no old state starts at Transition1Out.
        /// </summary>
        public enum ChangePhase
        {
            InActive,
            Transition1In,
            Transition1Out,
            Loading,
            Transition2In,
            Transition2Out
        }

        private STGame game;
        private GameStateObject oldState;
        private GameStateObject newState;
        private Thread loadThread;
        private ThreadLock loadLock;
        private bool releaseLock;
        private Transition transition1;
        private Transition transition2;

        public GameStateManager(STGame game)
            : this(game, new Transition(game), new Transition(game))
        { }

        /// <summary>
        /// Starts true so the wait loop in Update keeps spinning until the loading thread has begun
        /// a cycle and cleared it.
        /// </summary>
        bool stateLoaded = true;

        /// <summary>
        /// Creates a <see cref="GameStateManager"/> with the specified transitions.
        /// </summary>
        /// <param name="game"></param>
        /// <param name="transition1"></param>
        /// <param name="transition2"></param>
        public GameStateManager(STGame game, Transition transition1, Transition transition2)
        {
            this.game = game;

            loadThread = new Thread(LoadingThreadMain);
            Phase = ChangePhase.InActive;

            this.transition1 = transition1;
            this.transition2 = transition2;

            loadLock = new ThreadLock();

            // Taken before the thread starts, so the thread's first Lock waits until Update
            // releases it for a load.
            loadLock.Lock();
            loadThread.Start();
            Thread.Sleep(0);
        }
        
        public void Exit()
        {
            // The loading thread waits for loadLock, which the game thread holds; released with
            // exiting set, the thread ends.
            exiting = true;
            loadLock.Unlock();
        }

        private volatile bool exiting;

        /// <summary>
        /// Entry point for the loading thread.
        /// </summary>
        private void LoadingThreadMain()
        {
            // SetProcessorAffinity is the Xbox 360 call for pinning a thread. It keeps loading on
            // hardware thread 3.
#if XBOX
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 3 });
#endif

            STContentManager contentManager = game.Content as STContentManager;
            while (true)
            {
                // Each cycle waits here until Update unlocks. It then clears stateLoaded to signal
                // that it has taken over, and unlocks so Update can lock again for the next cycle.
                loadLock.Lock();
                if (exiting)
                    return;
                stateLoaded = false;
                Thread.Sleep(1000);
                loadLock.Unlock();
                        
                // The old state unloads and is collected first, so its content is released before
                // the new content loads.
                if (oldState != null)
                {
                    oldState.Unload(ref contentManager);
                    System.GC.Collect();
                }

                if (newState != null)
                    newState.Load(ref contentManager);

                // Set true only after loading ends. The loop then blocks at Lock again, which
                // LoadingUpdate sees as WaitSleepJoin.
                stateLoaded = true;
            }
        }

        /// <summary>
        /// Update function.
        /// </summary>
        /// <param name="time">Game Snapshot, <see cref="GameTime"/>.</param>
        public void Update(GameTime time, float timeStep)
        {
            // Phase methods only set releaseLock. The handoff itself happens here, at the start of
            // the next Update.
            if (releaseLock)
            {
                releaseLock = false;
                loadLock.Unlock();
                // Spins on the game thread, logging every pass, until the loading thread has
                // started and cleared stateLoaded. Locking again makes its next cycle wait.
                while (loadThread.ThreadState == ThreadState.Unstarted || stateLoaded)
                    STGame.console.Add("Waiting for loading thread to take over");
                // loading thread is locked...
                loadLock.Lock();
            }
            
            switch (Phase)
            {
                    
                case ChangePhase.Transition1In:
                    Transition1InUpdate(time, timeStep);
                    break;
                    
                case ChangePhase.Transition1Out:
                    Transition1OutUpdate(timeStep);
                    break;
                    
                case ChangePhase.Loading:
                    LoadingUpdate(timeStep);
                    break;
                    
                case ChangePhase.Transition2In:
                    Transition2InUpdate(timeStep);
                    break;
                    
                case ChangePhase.Transition2Out:
                    Transition2OutUpdate(time, timeStep);
                    break;
                    
            }
        }

        private void Transition1InUpdate(GameTime time, float timeStep)
        {
            transition1.Update(timeStep);

            if (transition1.ReachedMidPoint)
            {
                Phase = ChangePhase.Transition1Out;
                    
                // Start Loading
                releaseLock = true;
            }
            else if (oldState != null)
                oldState.Update(time, timeStep);
        }

        private void Transition1OutUpdate(float timeStep)
        {
            transition1.Update(timeStep);

            if (transition1.Active == false)
                Phase = ChangePhase.Loading;
        }

        private void LoadingUpdate(float timeStep)
        {
            // Requires both a finished load and a blocked thread. WaitSleepJoin alone is also true
            // during the thread's Sleep.
            if ((loadThread.ThreadState == ThreadState.WaitSleepJoin) && stateLoaded)
            {
                transition2.Start();
                Phase = ChangePhase.Transition2In;
            }  
        }

        private void Transition2InUpdate(float timeStep)
        {
            transition2.Update(timeStep);
            if (transition2.ReachedMidPoint)
            {
                // Runs on the game thread after loading and before newState is first updated.
                newState.Initialise();
                Phase = ChangePhase.Transition2Out;
            }
        }

        private void Transition2OutUpdate(GameTime time, float timeStep)
        {
            transition2.Update(timeStep);
            if (transition2.Active == false)
            {
                Active = false;
                Phase = ChangePhase.InActive;
            }
            else
                newState.Update(time, timeStep);
        }

        /// <summary>
        /// Initates a state change.
        /// </summary>
        /// <param name="oldState"></param>
        /// <param name="newState"></param>
        public void ChangeState(GameStateObject oldState, GameStateObject newState)
        {
            this.newState = newState;
            this.oldState = oldState;

            
            Active = true;

            // With nothing to fade out, the first transition starts at its midpoint, and loading
            // is released on the next Update.
            if (oldState == null)
            {
                transition1.StartFromMidPoint();
                Phase = ChangePhase.Transition1Out;

                // Start Loading
                releaseLock = true;
            }
            else
            {
                transition1.Start();
                Phase = ChangePhase.Transition1In;
            }
        }

        /// <summary>
        /// Gets bool indicating if the state manager has started the loading process.
        /// </summary>
        /// <returns></returns>
        public bool IsLoading()
        {
            return (Phase == ChangePhase.Transition1Out ||
                    Phase == ChangePhase.Loading ||
                    Phase == ChangePhase.Transition2In);
        }

        /// <summary>
        /// Gets an <see cref="Active"/> indicating if a state chane is in progress.
        /// </summary>
        public bool Active { get; private set; }

        /// <summary>
        /// Gets the current <see cref="ChangePhase"/> of the manager.
        /// </summary>
        public ChangePhase Phase { get; private set; }
        

        /// <summary>
        /// Gets the first <see cref="Transition"/> in the state manager.
        /// </summary>
        public Transition Transition1
        {
            get { return transition1; }
        }

        /// <summary>
        /// Gets the second <see cref="Transition"/> in the state manager.
        /// </summary>
        public Transition Transition2
        {
            get { return transition2; }
        }

        public override string ToString()
        {
            return Phase.ToString();
        }
    }
}
