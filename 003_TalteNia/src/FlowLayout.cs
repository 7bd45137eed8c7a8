/*
 * One-shot layout that places the container's children in a grid starting at the layout's X and Y,
 * wrapping once a running coordinate reaches a limit, and then turns itself off so Update has
 * nothing left to do. Gaps are added between neighbours, and each wrap advances by the largest
 * size seen on the row or column just finished.
 */
using Microsoft.Xna.Framework;

namespace TalteNia
{
    public class FlowLayout : Layout
    {
        public enum Flow
        {
            Horizontal,
            Vertical
        }

        public int HGap { get; set; }
        public int VGap { get; set; }

        public int RowWidth { get; set; }
        public int ColumnHeight { get; set; }

        public Flow FlowType { get; set; }

        public FlowLayout()
        {
            HGap = 0;
            VGap = 0;

            RowWidth = 0;
            ColumnHeight = 0;

            FlowType = Flow.Horizontal;
        }

        public override void Activated()
        {
            if (controlsContainer == null)
            {
                Active = false;
                return;
            }
            
            int x = X;
            int y = Y;

            int maxWidth = 0;
            int maxHeight = 0;

            foreach (Control control in controlsContainer.Controls)
            {
                // Positions come out as whole numbers because the running coordinates are ints and
                // sizes are truncated when added to them.
                control.X = x;
                control.Y = y;

                if (FlowType == Flow.Vertical)
                {
                    // Under Flow.Vertical controls advance left to right and wrap to a new row
                    // once x reaches RowWidth, an absolute coordinate that includes X; with the
                    // default RowWidth 0 every control starts its own row, giving a single column.
                    x += (int)control.Width + HGap;
                    maxHeight = (int)(control.Height > maxHeight ? control.Height : maxHeight);

                    if (x >= RowWidth)
                    {
                        y += maxHeight + VGap;
                        x = X;
                        maxHeight = 0;
                    }
                }
                else if (FlowType == Flow.Horizontal)
                {
                    // Under Flow.Horizontal, the default, controls advance top to bottom and wrap
                    // to a new column once y reaches ColumnHeight; with ColumnHeight 0 every
                    // control starts a new column, so they form one row.
                    y += (int)control.Height + VGap;
                    maxWidth = (int)(control.Width > maxWidth ? control.Width : maxWidth);
                    
                    if (y >= ColumnHeight)
                    {
                        x += maxWidth + HGap;
                        y = Y;
                        maxWidth = 0;
                    }
                }
            }

            Active = false;
        }

        public override void Update(float timeStep)
        {
            if (Active)
            {
                Active = false;
            }
        }
    }
}
