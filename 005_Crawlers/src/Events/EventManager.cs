/*
 * Holds every registered game event plus the subset currently live, and moves events between them.
 * Gameplay code calls a Trigger method for a trigger type; each registered event carrying that
 * trigger is started through Trigger() and joins the live list only if it is still triggered
 * afterwards. Each Update first lets self-triggered events run their own checks, then updates the
 * live events. Events that have stopped being triggered are dropped from the live list, and those
 * whose TriggerCount has reached MaxTriggerCount are also unregistered, so later triggers no
 * longer find them.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Crawlers.Events
{
    class EventManager
    {
        GameWorld world;

        /// <summary>
        /// Shared game state, exposed to callers through the State property.
        /// </summary>
        GameGameStateObject state;

        //all registered events
        List<GameEvent> events = new List<GameEvent>();

        //currently active events
        List<GameEvent> liveEvents = new List<GameEvent>();

        public EventManager(GameWorld world, GameGameStateObject state)
        {
            this.world = world;
            this.state = state;
        }

        public void Update(GameTime time)
        {
            //update all events, check for self triggered events
            float timeStep = (float)time.ElapsedGameTime.TotalSeconds;

            // Self-trigger checks run on every registered self-triggered event each frame, whether
            // or not it is live.
            foreach (GameEvent gameEvent in events)
            {
                if (gameEvent.SelfTriggered)
                {
                    gameEvent.DoSelfTriggerCheck(timeStep);
                }
            }

            // An index loop rather than foreach, because entries are removed while walking; i--
            // makes the next pass revisit the slot the removal shifted into.
            for (int i = 0; i < liveEvents.Count; i++)
            {
                GameEvent gameEvent = liveEvents[i];

                gameEvent.Update(timeStep);

                if (!gameEvent.Triggered)//no longer triggered
                {
                    // Only an event that has stopped being triggered leaves the live list, so an
                    // event that stays triggered is updated again next frame.
                    liveEvents.RemoveAt(i);
                    i--;

                    //check if we hit our trigger count and remove if neccessary
                    if (gameEvent.TriggerCount >= gameEvent.MaxTriggerCount)
                        events.Remove(gameEvent);
                }
            }
        }

        public void AddEvent(GameEvent gameEvent)
        {
            events.Add(gameEvent);
        }

        /// <summary>
        /// Empties only the registered list; events already live keep being updated until they stop
        /// being triggered.
        /// </summary>
        public void Clear()
        {
            events.Clear();
        }

        /// <summary>
        /// Looks only at live events, so an event that is registered but not running does not
        /// count.
        /// </summary>
        public bool IsEventTriggered(GameEvent.EventTrigger trigger)
        {
            foreach (GameEvent gameEvent in liveEvents)
            {
                if (gameEvent.HasTrigger(trigger))
                    return true;
            }

            return false;
        }

        public void TriggerLevelStart()
        {
            TriggerEvent(GameEvent.EventTrigger.LevelStart);
        }

        public void TriggerLevelCompleted()
        {
            TriggerEvent(GameEvent.EventTrigger.LevelCompleted);
        }

        public void TriggerLevelFailed()
        {
            TriggerEvent(GameEvent.EventTrigger.LevelFailed);
        }

        public void TriggerPowerConsumed()
        {
            TriggerEvent(GameEvent.EventTrigger.PowerConsumed);
        }

        public void TriggerPlayerDeath()
        {
            TriggerEvent(GameEvent.EventTrigger.PlayerDeath);
        }

        public void TriggerDistanceCheck()
        {
            TriggerEvent(GameEvent.EventTrigger.DistanceCheck);
        }

        public void TriggerPlayerDug()
        {
            TriggerEvent(GameEvent.EventTrigger.PlayerDug);
        }

        public void TriggerPlayerCollectedPower()
        {
            TriggerEvent(GameEvent.EventTrigger.PlayerCollectedPower);
        }

        /// <summary>
        /// Walks the registered list and starts each match. The per-event overload adds only to
        /// liveEvents, so the events list is not changed during this foreach.
        /// </summary>
        public void TriggerEvent(GameEvent.EventTrigger triggerType)
        {
            foreach (GameEvent gameEvent in events)
            {
                if (gameEvent.HasTrigger(triggerType))
                {
                    TriggerEvent(gameEvent);
                }
            }
        }

        /// <summary>
        /// The Triggered check keeps an event that is already running from being restarted or added
        /// to liveEvents a second time.
        /// </summary>
        public void TriggerEvent(GameEvent gameEvent)
        {
            //add any events that are not already triggered
            if (!gameEvent.Triggered)
            {
                gameEvent.Trigger();

                //if the self trigger has actually triggered the event then add to live list
                if (gameEvent.Triggered)
                {
                    liveEvents.Add(gameEvent);
                }
            }
        }

        public int EventCount
        {
            get { return events.Count; }
        }

        public GameGameStateObject State
        {
            get { return state; }
        }
    }
}
