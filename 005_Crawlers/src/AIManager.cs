using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TorlaVex.Misc;
using System.Threading;

namespace Crawlers {
    internal class AIManager {
        #region Fields

        private List<AIEntity> entities;
        private Queue<AIEntity> triggeredEntities;
        private Thread aiThread;
        private float aiPeriod = 0.1f;
        private ThreadLock agentLock;
        private bool active;

        #endregion

        #region Constructor

        public AIManager() {
            entities = new List<AIEntity>();
            triggeredEntities = new Queue<AIEntity>();
            agentLock = new ThreadLock();
            UpdatePerStep = 100;
        }

        #endregion

        #region Methods

        public void Start(bool threaded) {
            if (active) {
                return;
            }

            active = true;
            if (threaded) {
                aiThread = new Thread(new ThreadStart(RunAI));
                aiThread.Start();
            } else {
                aiThread = null;
            }
        }

        public void Stop() {
            active = false;
            if (aiThread != null) {
                aiThread.Join();
            }
        }

        public void Update(float timeStep) {
            if (!active) {
                return;
            }

            if (aiThread == null) {
                StepAI(timeStep);
            }
        }

        private void RunAI() {
#if XBOX
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 4 });
#endif
            float timeStep = 0;
            System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();
            timer.Start();
            while (active) {
                timeStep = timer.ElapsedMilliseconds / 1000f;
                timer.Reset();
                timer.Start();
                StepAI(timeStep);
                Thread.Sleep(10);
            }
            timer.Stop();
        }

        private void StepAI(float timeStep) {
            if (!active) {
                return;
            }

            agentLock.Lock();
            foreach (AIEntity entity in entities) {
                entity.TimeSinceUpdate += timeStep;
                if (!triggeredEntities.Contains(entity) && entity.TimeSinceUpdate >= entity.UpdateRate) {
                    triggeredEntities.Enqueue(entity);
                }
            }
            agentLock.Unlock();

            int ticks = 0;
            while (ticks < UpdatePerStep && triggeredEntities.Count > 0) {
                // Taken under the lock, so a Clear on another thread cannot empty the queue
                // between the count check and the dequeue.
                agentLock.Lock();
                AIEntity entity = triggeredEntities.Count > 0 ? triggeredEntities.Dequeue() : null;
                agentLock.Unlock();
                if (entity == null) {
                    break;
                }
                entity.Agent.UpdateAI(entity.TimeSinceUpdate);
                entity.TimeSinceUpdate -= entity.UpdateRate;
                ticks++;
            }
        }

        public void AddAgent(IAIAgent agent, float updateRate) {
            agentLock.Lock();
            AIEntity aiEntity = new AIEntity(this, agent);
            aiEntity.UpdateRate = updateRate;
            entities.Add(aiEntity);
            agentLock.Unlock();
        }

        public void RemoveAgent(IAIAgent agent) {
            agentLock.Lock();
            for (int i = 0; i < entities.Count; i++) {
                if (entities[i].Agent == agent) {
                    entities.RemoveAt(i);
                    break;
                }
            }
            agentLock.Unlock();
        }

        public void Clear() {
            agentLock.Lock();
            entities.Clear();
            triggeredEntities.Clear();
            agentLock.Unlock();
        }

        #endregion

        #region Properties

        public int UpdatePerStep { get; set; }
        
        #endregion

        #region Inner Classes

        class AIEntity {
            private AIManager manager;

            public float TimeSinceUpdate {get;set;}
            public float UpdateRate { get; set; }
            public IAIAgent Agent { get; private set; }

            public AIEntity(AIManager manager, IAIAgent agent) {
                this.manager = manager;
                this.Agent = agent;
            }
        }

        #endregion
    }
}
