/*
 * Moves selection and raises actions across the children of one container. Stepping works from the
 * first or last enabled selected child, searches forward or backward with wraparound for an
 * enabled child, and moves the Selected flag there; pointer selection and the action triggers work
 * on the Selected flags directly.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace TalteNia
{
    public class UIController
    {
        protected IControlsContainer controlsContainer;
        protected Control currentLevel;

        public UIController(IControlsContainer controlsContainer)
        {
            this.controlsContainer = controlsContainer;
        }

        public virtual void SelectNext()
        {
            if (controlsContainer.Count() == 0)
            {
                return;
            }

            // With nothing selected, index is -1 and the search starts at child 0.
            int index = controlsContainer.GetFirstSelectedIndex();

            int next = (index + 1) % controlsContainer.Count();

            // The loop only bounds the search to Count steps; with four children and child 3
            // selected it checks 0, then 1 if 0 is disabled, and so on.
            foreach (Control control in controlsContainer.Controls)
            {
                if (controlsContainer[next].Selectable)
                {
                    break;
                }

                next++;
                next %= controlsContainer.Count();
            }

            // If every child is disabled, the selection is left as it is.
            if (!controlsContainer[next].Selectable)
            {
                return;
            }

            // When nothing was selected, child 0 is cleared before the target is set. If the only
            // enabled child is already selected, the search wraps back to it and it ends up
            // selected again.
            if (index < 0)
            {
                index = 0;
            }
            

            // Only the first enabled selected child is cleared; any other selected children keep
            // their flag.
            controlsContainer[index].Selected = false;
            controlsContainer[next].Selected = true;
        }

        public virtual void SelectPrevious()
        {
            if (controlsContainer.Count() == 0)
            {
                return;
            }

            int index = controlsContainer.GetLastSelectedIndex();
            int previous;

            // With nothing selected, the search begins at the last child itself instead of the one
            // before it.
            if (index < 0)
            {
                index = controlsContainer.Count() - 1;
                previous = index;
            }
            else
            {
                // Adding Count before subtracting keeps the operand non-negative, so index 0 of 4
                // gives 3.
                previous = (index + controlsContainer.Count() - 1) % controlsContainer.Count();
            }

            foreach (Control control in controlsContainer.Controls)
            {
                if (controlsContainer[previous].Selectable)
                {
                    break;
                }

                previous--;
                if (previous < 0)
                {
                    previous += controlsContainer.Count();
                }
            }

            if (!controlsContainer[previous].Selectable)
            {
                return;
            }

            controlsContainer[index].Selected = false;
            controlsContainer[previous].Selected = true;
        }

        public virtual void SelectAtPoint(Vector2 point)
        {
            SelectNone();
            foreach (Control control in controlsContainer.Controls)
            {
                // Rectangle.Contains includes the left and top edges and excludes the right and
                // bottom; the point is truncated to ints, every child hit is selected, and
                // Selectable is not checked.
                if (control.Bounds.Contains((int)point.X, (int)point.Y))
                {
                    control.Selected = true;
                }
            }
        }

        public virtual void SelectNone()
        {
            foreach (Control control in controlsContainer.Controls)
            {
                control.Selected = false;
            }
        }

        public virtual void CancelStart()
        {
            // Only the first child marked Cancel, in list order, receives the action.
            foreach (Control control in controlsContainer.Controls)
            {
                if (control.Cancel)
                {
                    control.ActionStart();
                    return;
                }
            }
        }

        public virtual void CancelEnd()
        {
            foreach (Control control in controlsContainer.Controls)
            {
                if (control.Cancel)
                {
                    control.ActionEnd();
                    return;
                }
            }
        }

        public virtual void ActionStart()
        {
            // Children are triggered from last to first, and every selected child fires whether or
            // not it is enabled.
            foreach (Control control in controlsContainer.Controls.Reverse())
            {
                if (control.Selected)
                {
                    control.ActionStart();
                }
            }
        }

        public virtual void ActionEnd()
        {
            // Uses the same reverse order as ActionStart, so start and end reach the controls in
            // matching order.
            foreach (Control control in controlsContainer.Controls.Reverse())
            {
                if (control.Selected)
                {
                    control.ActionEnd();
                }
            }
        }
    }
}
