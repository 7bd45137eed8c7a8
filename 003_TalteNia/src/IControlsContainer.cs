/*
 * Contract for anything holding an ordered list of child controls, letting layouts and the input
 * controller place, select and trigger children; selection indices are positions usable with the
 * indexer, and -1 means none.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TalteNia
{
    public interface IControlsContainer
    {
        IEnumerable<Control> Controls { get; }
        Control this[int index] { get; }

        void SetLayout(Layout layout);
        Layout GetLayout();
        void UpdateLayout(float timeStep);
        void Refresh();

        bool Selectable { get; }

        void UpdateControls(float timeStep);
        void DrawControls(SpriteBatch spriteBatch);
        void AddControl(Control control);
        void RemoveControl(Control control);
        void RemoveAllControls();
        int Count();

        void ActionStart();
        void ActionEnd();

        int GetFirstSelectedIndex();
        int GetLastSelectedIndex();
    }
}
