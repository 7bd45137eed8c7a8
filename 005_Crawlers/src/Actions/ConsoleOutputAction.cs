/*
 * Action that, when run, appends the text given at construction to the world's console.
 */
using System;

namespace Crawlers.Actions
{
    class ConsoleOutputAction : GameAction
    {
        protected string text;

        public ConsoleOutputAction(GameWorld world, string text)
            : base(world)
        {
            this.text = text;
        }

        public override void DoAction()
        {
            world.Console.Add(text);
        }
    }
}
