using System;
using System.Collections.Generic;
using System.Linq;

namespace Crawlers.Events
{
    /// <summary>
    /// A scripted level event: a list of triggers that fire it and an ordered queue of actions run
    /// one at a time until an action stays active.
    /// </summary>
    class GameEvent
    {
        public enum EventTrigger
        {
            LevelStart = 1,
            LevelCompleted = 2,
            LevelFailed = 3,
            PowerConsumed = 4,
            PlayerDeath = 5,
            DistanceCheck = 6,
            PlayerDug = 7,
            PlayerCollectedPower = 8
        }

        protected GameWorld world;
        protected EventManager manager;

        /// <summary>
        /// AddTrigger keeps this list free of duplicates, so each trigger appears at most once.
        /// </summary>
        private List<EventTrigger> triggers = new List<EventTrigger>();
        private List<Actions.GameAction> actions = new List<Actions.GameAction>();

        private Actions.GameAction liveAction = null;
        private int liveActionIndex = -1;

        /// <summary>
        /// MaxTriggerCount starts at 0; TriggerCount counts every call to Trigger and is never
        /// reset here.
        /// </summary>
        public GameEvent(GameWorld world, EventManager manager, byte id)
        {
            this.world = world;
            this.manager = manager;
            ID = id;

            MaxTriggerCount = 0;
        }

        public void AddTrigger(EventTrigger trigger)
        {
            if (!HasTrigger(trigger))
            {
                triggers.Add(trigger);
            }
        }

        public void AddAction(Actions.GameAction action)
        {
            actions.Add(action);
        }

        public bool HasTrigger(EventTrigger trigger)
        {
            return triggers.Contains(trigger);
        }

        /// <summary>
        /// Trigger the event, start to do it's actions queue, but don't update (we don't have timeStep here).
        /// </summary>
        public void Trigger()
        {
            // Actions that finish inside DoAction are passed over in the same call; the first one
            // still active after DoAction becomes the live action and the rest wait for Update.
            TriggerCount++;

            int i = 0;
            foreach (Actions.GameAction action in actions)
            {
                action.DoAction();
                // If the result is an active action, put it as live action
                if (action.Active)
                {
                    liveAction = action;
                    liveActionIndex = i;
                    break;
                }
                i++;
            }

            // If no action stayed active, or the list is empty, the event is not Triggered.
            if (liveAction == null)
            {
                Triggered = false;
            }
            else
            {
                Triggered = true;
            }
        }

        /// <summary>
        /// For triggers that don't have an external source.
        /// </summary>
        public virtual void DoSelfTriggerCheck(float timeStep) { }

        /// <summary>
        /// When the live action finishes, the following actions are started in order within this
        /// same frame until one stays active or the list runs out.
        /// </summary>
        public void Update(float timeStep)
        {
            if (liveAction != null)
            {
                liveAction.Update(timeStep);

                // Check to see if the previous action is finished
                if (liveAction.Active == false)
                {
                    // Go to the next action
                    liveActionIndex++;

                    // Until we find one that's active, or until no more actions in the list
                    while (liveActionIndex < actions.Count)
                    {
                        liveAction = actions[liveActionIndex];
                        liveAction.DoAction();

                        if (liveAction.Active)
                        {
                            break;
                        }

                        liveActionIndex++;
                    }

                    // If action count reached, no live action
                    if (liveAction.Active == false)
                    {
                        liveAction = null;
                        liveActionIndex = -1;
                    }
                }
            }

            if (liveAction == null)
            {
                Triggered = false;
            }
            else
            {
                Triggered = true;
            }
        }

        public byte ID
        {
            get;
            private set;
        }

        public bool Triggered
        {
            get;
            protected set;
        }

        public bool SelfTriggered
        {
            get;
            protected set;
        }

        public int TriggerCount
        {
            get;
            protected set;
        }

        public int MaxTriggerCount
        {
            get;
            set;
        }
    }
}
