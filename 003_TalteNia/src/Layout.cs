/*
 * Base layout: DoLayout marks it active and calls Activated, which subclasses override to place
 * the container's controls and decide whether to stay active; the base Update clears Active on the
 * next update. SetControlsContainer must come first, since placement reads the container.
 */
namespace TalteNia
{
    public class Layout
    {
        public bool Active { get; protected set; }

        public int X { get; set; }
        public int Y { get; set; }

        protected IControlsContainer controlsContainer;

        public Layout()
        {
        }

        public void SetControlsContainer(IControlsContainer controlsContainer)
        {
            this.controlsContainer = controlsContainer;
        }

        public virtual void Update(float timeStep)
        {
            if (Active)
            {
                Active = false;
            }
        }

        public virtual void Activated()
        {
        }

        public void DoLayout()
        {
            Active = true;
            Activated();
        }
    }
}
