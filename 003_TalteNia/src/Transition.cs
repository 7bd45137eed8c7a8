/*
 * Base transition with no duration of its own: Begin marks it active and the first Update ends it,
 * so it lasts a single update. Begin(float) stores the length and then calls the virtual Begin, so
 * subclasses can reset their timing.
 */
namespace TalteNia
{
    public class Transition
    {
        public bool Active { get; protected set; }
        public float Value { get; protected set; }

        protected float currentTime;
        protected float transitionLength;

        public Transition()
        {

        }

        public virtual void Update(float timeStep)
        {
            End();
        }

        public virtual void Begin()
        {
            Active = true;
        }

        public virtual void Begin(float transitionLength)
        {
            this.transitionLength = transitionLength;
            Begin();
        }

        public virtual void End()
        {
            Active = false;
        }
    }
}
