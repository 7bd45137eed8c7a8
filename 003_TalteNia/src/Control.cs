/*
 * Base UI element that is also a container: it keeps float position and size, mirrors them into a
 * rounded integer Bounds rectangle, and owns an ordered list of children that it updates and draws
 * in list order. SetLayout binds a Layout to this container and runs it at once; UpdateLayout and
 * Refresh later step or rerun it. Selection state lives on each child, and the index helpers count
 * a child as selected only when it is also enabled. Action events are raised with null event
 * arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TalteNia
{
    public class Control : IControlsContainer
    {
        public uint ID { get; private set; }
        public float Rotation { get; set; }
        public bool Visible { get; set; }
        public bool Enabled { get; set; }
        public bool Selected { get; set; }
        public bool Cancel { get; set; }
        public object Tag { get; set; }

        /// <summary>
        /// Setting Bounds overwrites both position and size from the rectangle, then rebuilds the
        /// rectangle through the same rounding the other setters use.
        /// </summary>
        public Rectangle Bounds
        {
            get { return bounds; }
            set
            {
                position = new Vector2(value.X, value.Y);
                size = new Vector2(value.Width, value.Height);
                UpdateBounds();
            }
        }

        /// <summary>
        /// Each read returns whichever list the controls field holds at that moment, which lets
        /// subclasses swap the child list and have layouts and controllers follow.
        /// </summary>
        public IEnumerable<Control> Controls { get { return controls; } } 

        public Control this[int index]
        {
            get { return controls[index]; }
        }

        public float X
        {
            get { return position.X; }
            set
            {
                position.X = value;
                UpdateBounds();
            }
        }

        public float Y
        {
            get { return position.Y; }
            set
            {
                position.Y = value;
                UpdateBounds();
            }
        }

        public float Width
        {
            get { return size.X; }
            set
            {
                size.X = value;
                UpdateBounds();
            }
        }

        public float Height
        {
            get { return size.Y; }
            set
            {
                size.Y = value;
                UpdateBounds();
            }
        }

        public Vector2 Position
        {
            get { return position; }
            set
            {
                position = value;
                UpdateBounds();
            }
        }

        /// <summary>
        /// A control counts as selectable exactly when it is enabled; Visible plays no part.
        /// </summary>
        public bool Selectable
        {
            get { return Enabled; }
        }

        public event EventHandler ActionStarted;
        public event EventHandler ActionEnded;

        protected Layout currentLayout;

        /// <summary>
        /// Protected so subclasses can replace the whole list; the indexer, Count and the selection
        /// helpers all follow this field.
        /// </summary>
        protected List<Control> controls = new List<Control>();
        private Rectangle bounds = new Rectangle();
        private Vector2 position = new Vector2();
        private Vector2 size = new Vector2();

        public Control()
        {
            ID = 0;
            Rotation = 0.0f;
            Visible = true;
            Enabled = true;
            Selected = false;
        }

        /// <summary>
        /// The base update and draw recurse into children without checking Enabled or Visible; the
        /// image, label and menu subclasses add those checks.
        /// </summary>
        public virtual void Update(float timeStep)
        {
            UpdateControls(timeStep);
        }

        public virtual void Draw(SpriteBatch spriteBatch)
        {
            DrawControls(spriteBatch);
        }

        /// <summary>
        /// The layout must not be null. The container is handed over before DoLayout because
        /// Activated reads it, and placement happens immediately rather than on the next update.
        /// </summary>
        public void SetLayout(Layout layout)
        {
            currentLayout = layout;
            currentLayout.SetControlsContainer(this);
            currentLayout.DoLayout();
        }

        public Layout GetLayout()
        {
            return currentLayout;
        }

        public void UpdateLayout(float timeStep)
        {
            if (currentLayout != null)
            {
                currentLayout.Update(timeStep);
            }
        }

        public void Refresh()
        {
            if (currentLayout != null)
            {
                currentLayout.DoLayout();
            }
        }

        // Helpers

        private void UpdateBounds()
        {
            // Position and size are rounded to the nearest whole pixel, so X 10.6 and Width 20.4
            // give bounds X 11 and Width 20.
            bounds.X = (int)Math.Round(position.X);
            bounds.Y = (int)Math.Round(position.Y);
            bounds.Width = (int)Math.Round(size.X);
            bounds.Height = (int)Math.Round(size.Y);
        }

        // IControlsContainer implementation

        public void UpdateControls(float timeStep)
        {
            foreach (Control control in controls)
            {
                control.Update(timeStep);
            }
        }

        public void DrawControls(SpriteBatch spriteBatch)
        {
            foreach (Control control in controls)
            {
                control.Draw(spriteBatch);
            }
        }

        public void AddControl(Control control)
        {
            controls.Add(control);
        }

        public void RemoveControl(Control control)
        {
            controls.Remove(control);
        }

        public void RemoveAllControls()
        {
            controls.Clear();
        }

        /// <summary>
        /// Subscribers receive this control as sender and null as the event arguments; nothing
        /// happens when no handler is attached.
        /// </summary>
        public virtual void ActionStart()
        {
            if (ActionStarted != null)
            {
                ActionStarted(this, null);
            }
        }

        public virtual void ActionEnd()
        {
            if (ActionEnded != null)
            {
                ActionEnded(this, null);
            }
        }

        public int GetFirstSelectedIndex()
        {
            // The index counts every child, not only selectable ones, so it can be used with the
            // indexer; a selected but disabled child is skipped, and -1 means no enabled child is
            // selected.
            int index = 0;

            foreach (Control control in Controls)
            {
                if (control.Selectable)
                {
                    if (control.Selected)
                    {
                        return index;
                    }
                }

                index++;
            }

            return -1;
        }

        public int GetLastSelectedIndex()
        {
            // Walks the children backward while counting down from the last index, so the result
            // is the forward-list position of the last enabled selected child.
            int index = controls.Count() - 1;

            foreach (Control control in Controls.Reverse())
            {
                if (control.Selectable)
                {
                    if (control.Selected)
                    {
                        return index;
                    }
                }

                index--;
            }

            return -1;
        }

        public int Count()
        {
            return controls.Count();
        }

        /// <summary>
        /// Drops every subscriber at once, including ones added by other code.
        /// </summary>
        public void RemoveActionStarted()
        {
            ActionStarted = null;
        }

        public void RemoveActionEnded()
        {
            ActionEnded = null;
        }
    }
}
