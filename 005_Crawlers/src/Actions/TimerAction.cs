/*
 * Action that, when run, resets its clock and becomes active; each Update adds the step to that
 * clock and deactivates it once the total reaches time. For example, time 2 with 0.5-second steps
 * deactivates on the fourth step.
 */
namespace Crawlers.Actions
{
    class TimerAction : GameAction
    {
        protected float time;
        protected float currentTime;

        public TimerAction(GameWorld world, float time) : base(world)
        {
            this.time = time;
        }

        public override void Update(float timeStep)
        {
            currentTime += timeStep;

            if (currentTime >= time)
                Active = false;
        }

        public override void DoAction()
        {
            currentTime = 0;
            Active = true;
        }
    }
}
