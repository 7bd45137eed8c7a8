/*
 * Shows a sequence of pages in a screen rectangle, one page at a time, over an optional
 * background. The owner adds pages, calls Update each frame so the current page can reveal its
 * lines, and calls Draw to render the background and that page; Next and Previous move between
 * pages. currentPageIndex runs from -1 (no pages, after Reset) up to pages.Count, which means past
 * the last page. Update and Draw act only when it names a real page.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TorlaVex.Misc.GameTextBox
{
    public class GameTextBox
    {
        /// <summary>
        /// Supplies the SpriteBatch that both the background and the pages draw with.
        /// </summary>
        protected STGame game;
        /// <summary>
        /// Drawn stretched over bounds only when not null.
        /// </summary>
        protected Graphics.RegionedTexture background;
        
        /// <summary>
        /// Kept in step with Position and Size, because both setters call UpdateBounds.
        /// </summary>
        private Rectangle bounds;

        private Vector2 position;
        private Vector2 size;
        private Vector2 border;

        private Color backColour;

        protected List<Page> pages = new List<Page>();
        protected int currentPageIndex = -1;

        public GameTextBox(STGame game, Vector2 position, Vector2 size)
        {
            this.game = game;

            Position = position;
            Size = size;

            border = new Vector2(size.X * 0.05f, size.Y * 0.05f);

            bounds = new Rectangle((int)position.X, (int)position.Y, (int)size.X, (int)size.Y);

            // Default page to first.
            currentPageIndex = 0;

            // Tint passed to the background draw.
            backColour = new Color(0.3f, 0, 0.3f, 0.7f);

            // Default.
            Margin = Vector2.Zero;
        }

        /// <summary>
        /// Converts elapsed game time to seconds, the unit the page and its segments compare
        /// against ScrollInterval.
        /// </summary>
        public virtual void Update(GameTime time)
        {
            float timeStep = (float)time.ElapsedGameTime.TotalSeconds;

            if (currentPageIndex >= 0 && currentPageIndex < pages.Count)
            {
                Page currentPage = pages[currentPageIndex];

                // Update current page.
                currentPage.Update(timeStep);
            }
        }

        /// <summary>
        /// Visible is an auto property that starts false, so nothing draws until the owner sets it.
        /// </summary>
        public virtual void Draw()
        {
            if (Visible)
            {
                // Draw background.
                if (background != null)
                    background.Draw(game.SpriteBatch, bounds, backColour);

                // Draw current page.
                if (currentPageIndex >= 0 && currentPageIndex < pages.Count)
                {
                    Page currentPage = pages[currentPageIndex];

                    // Draw page with margin.
                    currentPage.Draw(game.SpriteBatch, Position + Margin);
                }
            }
        }

        private void UpdateBounds()
        {
            bounds.X = (int)Position.X;
            bounds.Y = (int)Position.Y;
            bounds.Width = (int)Size.X;
            bounds.Height = (int)Size.Y;
        }

        public void AddPage(Page page)
        {
            pages.Add(page);
        }

        /// <summary>
        /// The index may reach pages.Count, one past the last page; FinishedLastPage reports that
        /// state, and Update and Draw then skip the page.
        /// </summary>
        public void Next()
        {
            if (currentPageIndex < pages.Count)
                currentPageIndex++;
        }

        /// <summary>
        /// Stops at 0, and from pages.Count it steps back onto the last page.
        /// </summary>
        public void Previous()
        {
            if (currentPageIndex > 0)
                currentPageIndex--;
        }

        /// <summary>
        /// Rewinds every page so the box can be replayed from its first line.
        /// </summary>
        public void Reset()
        {
            foreach (var page in pages)
            {
                page.Reset();
            }

            // Set current page to 0 if there is one, otherwise to -1 because there are none.
            if (pages.Count > 0)
                currentPageIndex = 0;
            else
                currentPageIndex = -1;
        }

        /// <summary>
        /// With no pages and an index of -1 after Reset, this is true, because -1 equals 0 - 1.
        /// </summary>
        public bool LastPageReached()
        {
            return currentPageIndex == pages.Count - 1;
        }

        public bool FinishedLastPage()
        {
            return currentPageIndex == pages.Count;
        }

        /// <summary>
        /// Guards the range first, so an index of -1 or pages.Count yields false instead of
        /// throwing.
        /// </summary>
        public bool CurrentPageFinished()
        {
            return currentPageIndex >= 0 && currentPageIndex < pages.Count && pages[currentPageIndex].AllLinesShown();
        }

        public bool Visible { get; set; }

        public Vector2 Position { get { return position; } set { position = value; UpdateBounds(); } }
        public Vector2 Size { get { return size; } set { size = value; UpdateBounds(); } }

        /// <summary>
        /// Offsets only the page from Position; the background still fills bounds.
        /// </summary>
        public Vector2 Margin { get; set; }
    }
}
