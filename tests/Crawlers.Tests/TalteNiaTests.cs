/*
 * Tests the menu controls in TalteNia through a UIController wrapped around one sub-menu of
 * labels. The Menu helper builds that menu. The tests then drive selection, action and cancel
 * through the controller, and check where flow layouts place the labels.
 */
using System.Collections.Generic;
using TalteNia;
using Xunit;

namespace Crawlers.Tests
{
    public class TalteNiaTests
    {
        /// <summary>
        /// Adds one 100 by 20 label per flag to a sub-menu named Main and makes it current. At
        /// least one flag is needed, because labels[0] is indexed unconditionally.
        /// </summary>
        static (MenuControl, UIController, List<LabelControl>) Menu(params bool[] enabled)
        {
            MenuControl menu = new MenuControl();
            menu.AddSubMenu("Main");
            var labels = new List<LabelControl>();
            foreach (bool on in enabled)
            {
                LabelControl label = new LabelControl { Enabled = on, Width = 100, Height = 20 };
                labels.Add(label);
                menu.AddControl("Main", label);
            }
            menu.SetCurrentMenu("Main");
            // The starting selection is set on the label itself before the controller is built, so
            // every test begins with the first entry selected.
            labels[0].Selected = true;
            return (menu, new UIController(menu), labels);
        }

        [Fact]
        public void SelectionSkipsDisabledEntriesAndWraps()
        {
            // The entries are on, off, on. SelectNext from 0 skips the disabled entry 1 and lands
            // on 2. SelectNext from 2 wraps to 0, and SelectPrevious from 0 wraps back to 2.
            var (menu, ui, labels) = Menu(true, false, true);
            ui.SelectNext();
            Assert.True(labels[2].Selected);
            Assert.False(labels[0].Selected);
            ui.SelectNext();
            Assert.True(labels[0].Selected);
            ui.SelectPrevious();
            Assert.True(labels[2].Selected);
        }

        [Fact]
        public void ActionGoesToTheSelectedEntryAndCancelToTheCancelEntry()
        {
            var (menu, ui, labels) = Menu(true, true);
            var fired = new List<string>();
            labels[0].ActionEnded += (s, e) => fired.Add("first");
            labels[1].ActionEnded += (s, e) => fired.Add("second");
            // Only the second label is flagged Cancel, so ActionEnd should reach the selected
            // first label and CancelEnd the second, recording "first" then "second".
            labels[1].Cancel = true;
            ui.ActionEnd();
            ui.CancelEnd();
            Assert.Equal(new[] { "first", "second" }, fired);
        }

        [Fact]
        public void FlowLayoutsStackVerticallyAndWrapHorizontally()
        {
            var (menu, ui, labels) = Menu(true, true, true);
            // Each label is 20 high with a vertical gap of 5, so the Y values go 50, 75, 100 while
            // X stays at 10.
            menu.SetLayout(new FlowLayout { FlowType = FlowLayout.Flow.Vertical, X = 10, Y = 50, VGap = 5 });
            Assert.Equal(new[] { 50, 75, 100 }, labels.ConvertAll(l => (int)l.Y));
            Assert.All(labels, l => Assert.Equal(10, (int)l.X));

            // A column height of 40 holds two 20-high labels, at Y 0 and 20. The third label
            // starts a new column one label width (100) to the right.
            menu.SetLayout(new FlowLayout { FlowType = FlowLayout.Flow.Horizontal, X = 0, Y = 0, ColumnHeight = 40 });
            Assert.Equal(new[] { (0, 0), (0, 20), (100, 0) }, labels.ConvertAll(l => ((int)l.X, (int)l.Y)));

            // Changing Width after Bounds is set must keep the position and height and alter only
            // the bounds width.
            LabelControl placed = new LabelControl { Bounds = new Microsoft.Xna.Framework.Rectangle(10, 20, 30, 40) };
            placed.Width = 50;
            Assert.Equal(new Microsoft.Xna.Framework.Rectangle(10, 20, 50, 40), placed.Bounds);
            Assert.Equal((10, 20), ((int)placed.X, (int)placed.Y));
        }
    }
}
