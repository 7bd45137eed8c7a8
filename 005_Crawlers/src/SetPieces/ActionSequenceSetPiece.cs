/*
 * Runs a list of game actions one after another. Begin starts the first action, and each Update
 * moves past inactive actions, updates the current one and calls Stop once the list is exhausted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crawlers.Actions;

namespace Crawlers.SetPieces
{
    class ActionSequenceSetPiece : SetPiece
    {
        private List<GameAction> actions = new List<GameAction>();
        private int currentActionIndex = -1;

        public ActionSequenceSetPiece(GameWorld world, List<GameAction> actions) :
            base(world)
        {
            this.actions = actions;
        }

        protected override void Begin()
        {
            NextAction();
        }

        protected override void Update()
        {
            // DoAction runs on each action as it is reached, so actions that finish immediately
            // are all started and passed within one Update. An empty list goes straight to Stop.
            while (currentActionIndex < actions.Count && !actions[currentActionIndex].Active)
            {
                NextAction();
            }

            if (currentActionIndex < actions.Count)
            {
                actions[currentActionIndex].Update(timeStep);
            }
            else
            {
                currentActionIndex = -1;
                Stop();
            }
        }

        private void NextAction()
        {
            currentActionIndex++;

            if (currentActionIndex < actions.Count)
            {
                actions[currentActionIndex].DoAction();
            }
        }
    }
}
