/*
 * Control that holds named submenus, each with foreground and background control lists, and shows
 * one at a time by pointing the inherited child list at the chosen submenu's Items. Switching
 * menus snapshots the outgoing controls, starts the optional transition, and reruns the layout on
 * the new children; while the transition is active the old controls are drawn before the new ones.
 * Update steps the transition, then updates foreground controls, background controls and finally
 * the layout, which sees the current children because it reads them through this container.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TalteNia
{
    public class MenuControl : Control
    {
        /// <summary>
        /// Holds the two control lists of one menu; when the menu becomes current these list
        /// objects themselves are assigned to the menu's fields, not copies.
        /// </summary>
        public class SubMenu
        {
            public List<Control> Items { get; set; }
            public List<Control> BackgroundItems { get; set; }

            private MenuControl menu;

            public SubMenu(MenuControl menu)
            {
                this.menu = menu;
                Items = new List<Control>();
                BackgroundItems = new List<Control>();
            }

            public void SelectNext()
            {

            }

            public void SelectPrevious()
            {
            }
        }
        
        /// <summary>
        /// Null until SetCurrentMenu succeeds for the first time.
        /// </summary>
        public string CurrentMenu { get; protected set; }
        public Transition MenuTransition { get; set; }

        /// <summary>
        /// Stays null until a menu is chosen, which the background update and draw helpers treat as
        /// having no background.
        /// </summary>
        protected List<Control> backgroundControls;
        protected Dictionary<string, SubMenu> menus = new Dictionary<string, SubMenu>();
        /// <summary>
        /// References to the controls shown before the last switch, drawn first while the
        /// transition runs.
        /// </summary>
        protected List<Control> previousControls = new List<Control>();

        public MenuControl()
        {
        }

        public override void Update(float timeStep)
        {
            if (!Enabled)
            {
                return;
            }

            // The transition is stepped only while active, so once it ends the menu falls through
            // to the normal drawing path.
            if (MenuTransition != null &&
                MenuTransition.Active)
            {
                MenuTransition.Update(timeStep);
            }

            UpdateControls(timeStep);
            UpdateBackgroundControls(timeStep);
            // The layout runs after the controls, so an auto-scrolling layout shifts children
            // after they have updated in the same frame.
            UpdateLayout(timeStep);
        }

        protected virtual void UpdateBackgroundControls(float timeStep)
        {
            if (backgroundControls == null)
            {
                return;
            }
            
            foreach (Control control in backgroundControls)
            {
                control.Update(timeStep);
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!Visible)
            {
                return;
            }

            // During a transition the outgoing controls are drawn first, then the new background,
            // then the new foreground.
            if (MenuTransition != null &&
                MenuTransition.Active)
            {
                foreach (Control control in previousControls)
                {
                    control.Draw(spriteBatch);
                }

                DrawBackgroundControls(spriteBatch);
                DrawControls(spriteBatch);

                return;
            }

            DrawBackgroundControls(spriteBatch);
            DrawControls(spriteBatch);
        }

        protected virtual void DrawBackgroundControls(SpriteBatch spriteBatch)
        {
            if (backgroundControls == null)
            {
                return;
            }

            foreach (Control control in backgroundControls)
            {
                control.Draw(spriteBatch);
            }
        }

        public void AddSubMenu(string key)
        {
            SubMenu menu = new SubMenu(this);
            // Dictionary.Add throws if the key already exists, so each submenu name can be added
            // only once.
            menus.Add(key, menu);
        }

        public void RemoveSubMenu(string key)
        {
            menus.Remove(key);
        }

        /// <summary>
        /// Unknown keys are ignored silently. Because the current menu's Items list is the live
        /// child list, adding to the current key shows the control at once, though no layout pass
        /// runs until Refresh.
        /// </summary>
        public void AddControl(string key, Control control)
        {
            if (!menus.ContainsKey(key))
            {
                return;
            }

            SubMenu menu = menus[key];
            menu.Items.Add(control);
        }

        public void AddBackgroundControl(string key, Control control)
        {
            if (!menus.ContainsKey(key))
            {
                return;
            }

            SubMenu menu = menus[key];
            menu.BackgroundItems.Add(control);
        }

        public void RemoveControl(string key, Control control)
        {
            if (!menus.ContainsKey(key))
            {
                return;
            }

            SubMenu menu = menus[key];
            menu.Items.Remove(control);
        }

        public void RemoveBackgroundControl(string key, Control control)
        {
            if (!menus.ContainsKey(key))
            {
                return;
            }

            SubMenu menu = menus[key];
            menu.BackgroundItems.Remove(control);
        }

        public void RemoveAllControls(string key)
        {
            if (!menus.ContainsKey(key))
            {
                return;
            }

            SubMenu menu = menus[key];
            menu.Items.Clear();
        }

        public void RemoveAllBackgroundControls(string key)
        {
            if (!menus.ContainsKey(key))
            {
                return;
            }

            SubMenu menu = menus[key];
            menu.BackgroundItems.Clear();
        }

        public void SetCurrentMenu(string key)
        {
            // An unknown key leaves the current menu, transition and snapshot untouched.
            if (menus.ContainsKey(key))
            {
                if (MenuTransition != null)
                {
                    MenuTransition.Begin();
                }

                // The snapshot is rebuilt rather than appended, so only the immediately preceding
                // menu is drawn during the transition; it copies references before the fields are
                // pointed at the new lists.
                previousControls.Clear();
                if (backgroundControls != null)
                {
                    previousControls.AddRange(backgroundControls);
                }
                if (controls != null)
                {
                    previousControls.AddRange(controls);
                }

                CurrentMenu = key;

                SubMenu menu = menus[CurrentMenu];

                // Assigning the submenu lists to the inherited fields means later edits through
                // the submenu, or through the single-argument AddControl and RemoveControl, change
                // the same list.
                controls = menu.Items;
                backgroundControls = menu.BackgroundItems;

                // Reruns the layout, if one is set, so the new children are placed before the next
                // draw.
                Refresh();
            }
        }
    }
}
