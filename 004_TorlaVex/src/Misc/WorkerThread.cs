using System.Collections.Generic;
using System.Threading;


namespace TorlaVex.Misc
{
    /// <summary>
    /// Helper class to minimise the code to create worker threads. This was required to load and unload
    /// assets safely (i.e not locking the game). This worker thread is designed to work for most of our asset management
    /// </summary>
    public class WorkerThread
    {
        #region Variables

        protected bool workerActive;

        private Thread workerThread;
        
        protected STContentManager content;

        private List<MemoryResource> resourcesToLoad, resourcesToUnload;

        private ThreadLock loadLock;
        private ThreadLock unloadLock;

        protected int restTime = 100;

        #endregion

        #region Properties

        public bool Active
        {
            get { return workerActive; }
        }

        #endregion

        #region Constructor

        public WorkerThread(STGame game)
        {
            content = new STContentManager(game.Services);
            // Appends to the root so assets load from a Content subfolder below it.
            content.RootDirectory += @"\Content";

            Init();
        }

        public WorkerThread(STGame game, STContentManager content)
        {
            this.content = content;

            Init();
        }

        private void Init()
        {
            // Create thread
            workerThread = new Thread(WorkerThreadMain);

            // Locks
            loadLock = new ThreadLock();
            unloadLock = new ThreadLock();

            // Resource queues
            resourcesToLoad = new List<MemoryResource>();
            resourcesToUnload = new List<MemoryResource>();

        }

        #endregion

        #region Thread Methods

        /// <summary>
        /// Our master thread function to run our thread and handle our queues of load/unload requests
        /// </summary>
        private void WorkerThreadMain()
        {            
            List<MemoryResource> resources = new List<MemoryResource>();

            // Polls both queues every restTime milliseconds while active, so a queued request can
            // wait up to that long.
            while (workerActive)
            {
                // Try load
                if (resourcesToLoad.Count > 0)
                {
                    // Get a list of resource to preload
                    loadLock.Lock();
                    {
                        // Items are moved to a local list under the lock, so loading happens
                        // outside it and callers of LoadResource are not held up.
                        foreach (MemoryResource r in resourcesToLoad)
                            resources.Add(r);

                        resourcesToLoad.Clear();
                    }
                    loadLock.Unlock();

                    // Load resources
                    foreach (MemoryResource r in resources)
                        r.Load(content);

                    // Clear
                    resources.Clear();

                    // Called with an empty name after each load batch.
                    content.GetAssetRefCount("");
                }
                
                // Try unload
                if (resourcesToUnload.Count > 0)
                {
                    // Get a list of resource to unload
                    unloadLock.Lock();
                    {
                        // Unloads run after the loads of the same pass, so a resource queued for
                        // both in one pass is loaded and then unloaded.
                        foreach (MemoryResource r in resourcesToUnload)
                            resources.Add(r);

                        resourcesToUnload.Clear();
                    }
                    unloadLock.Unlock();

                    // Unload resources
                    foreach (MemoryResource r in resources)
                        r.Unload(content);

                    // Clear
                    resources.Clear();
                }

                // Rest before checking the queues again
                Thread.Sleep(restTime);
            }
        }

        protected virtual void DoFurtherWork()
        {
          
        }
        #endregion

        #region Thread Control

        public void Start()
        {
            workerActive = true;
            // A Thread can only be started once; after Deactivate this worker cannot be restarted.
            workerThread.Start();
        }

        public void Deactivate()
        {
            workerActive = false;
            // The thread sees the flag after its current pass and sleep, and ends.
            workerThread.Join();
        }

        #endregion

        #region Resource Managment

        public void LoadResource(MemoryResource resource)
        {
            loadLock.Lock();
            {
                // Safe to call from any thread; the item is picked up on the worker's next pass.
                resourcesToLoad.Add(resource);
            }
            loadLock.Unlock();
        }

        public void UnloadResource(MemoryResource resource)
        {
            unloadLock.Lock();
            {
                resourcesToUnload.Add(resource);
            }
            unloadLock.Unlock();
        }

        #endregion
    }
}
