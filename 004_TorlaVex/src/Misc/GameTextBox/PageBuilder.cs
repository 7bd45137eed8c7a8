using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TorlaVex.Graphics;

namespace TorlaVex.Misc.GameTextBox
{
    /// <summary>
    /// Collects text, sprite, texture and sprite-sheet segments in order, then BuildPage wraps them
    /// into lines no wider than maxWidth. BuildPage removes every segment it uses, so the queue is
    /// empty once the page is built.
    /// </summary>
    public class PageBuilder
    {

        List<Page.Line.LineSegment> segments = new List<Page.Line.LineSegment>();

        public PageBuilder()
        {
            FontColour = Color.White;
            SpriteColour = Color.White;
        }

        public Page BuildPage(float maxWidth)
        {
            return BuildPage(maxWidth, 0);
        }

        /// <summary>
        /// The outer loop builds one line per pass. The inner loop takes segments from the front of
        /// the queue until one does not fit or the queue runs out. Each line starts lineHeight
        /// below the previous one. For example, with minLineHeight 20 and segments 14 and 24 high,
        /// the next line starts 24 lower.
        /// </summary>
        public Page BuildPage(float maxWidth, float minLineHeight)
        {
            Page page = new Page();
            StringBuilder tmpSB = STStringUtil.PopStringBuilder();
            List<Page.Line.LineSegment> current = new List<Page.Line.LineSegment>();
            float y = 0;


            while (segments.Count > 0)
            {
                current.Clear();

                float x = 0;
                float lineHeight = minLineHeight;

                while (segments.Count > 0)
                {
                    bool finishCurrentLine = false;
                    bool force = false;

                    Page.Line.LineSegment segment = segments[0];

                    if (segment is Page.Line.TextLineSegment)
                    {
                        Page.Line.TextLineSegment textLine = segment as Page.Line.TextLineSegment;

                        float widthRemaining = maxWidth - x;

                        // Only text segments are split to fit the space left on the line.
                        if (widthRemaining < textLine.Size.X)
                        {
                            float width;

                            // modifies the tmpSB stringbuilder
                            tmpSB.Length = 0;
                            // tmpSB is then compared with the full text. Empty means nothing fits,
                            // and shorter means the text is split at tmpSB.Length.
                            STStringUtil.GetClosestStringOfWidth(textLine.Text, ref tmpSB, textLine.Font, widthRemaining, out width);

                            if (tmpSB.Length == 0)
                            {
                                // On a line with no segments yet, the segment is forced in even
                                // though it is wider than maxWidth. The line is then closed with
                                // it.
                                if (current.Count == 0)
                                {
                                    // well then actually, we're not going to finish the current line, if there are no segments in the current line
                                    force = true;
                                }

                                // If the line already holds segments, this text moves whole to the
                                // next line.
                                finishCurrentLine = true;
                            }
                            else if (tmpSB.Length < textLine.Text.Length)
                            {
                                // we need to split the text line
                                // inserted segment has index 0
                                segments.Insert(0, new Page.Line.TextLineSegment(textLine.Font, tmpSB));

                                // calc the size
                                segments[0].CalculateSize();

                                // set the segment to the one we added
                                segment = segments[0];

                                // make the second segment with text that is not included (top be shown on the next line)
                                // we use a temp stringbuilder

                                StringBuilder tmpSB2 = STStringUtil.PopStringBuilder();
                                // The rest of the text, from tmpSB.Length onward, becomes the
                                // segment at index 1. It replaces the original, which the Insert
                                // pushed to that index.
                                tmpSB2.Concat(textLine.Text, tmpSB.Length, textLine.Text.Length);

                                // inserted segment has now index 1
                                segments[1] = new Page.Line.TextLineSegment(textLine.Font, tmpSB2);
                                segments[1].CalculateSize();
                                STStringUtil.PushStringBuilder(tmpSB2);

                                tmpSB.Length = 0;
                            }
                        }
                    }
                    else if (current.Count == 0)
                    {
                        // A sprite or texture wider than maxWidth cannot be split, so on a line
                        // with no segments yet it is forced in, as text is.
                        force = true;
                    }

                    // After a split, segment is the fitting prefix, so this check measures the
                    // shortened text.
                    if ((x + segment.Size.X <= maxWidth) || force)
                    {
                        // The line grows to its tallest placed segment, never below minLineHeight.
                        lineHeight = MathHelper.Max(lineHeight, segment.Size.Y);

                        segment.X = x;
                        segment.Y = y;

                        current.Add(segment);

                        x += segment.Size.X;


                        // remove the first segment, we've just used it
                        segments.RemoveAt(0);
                    }
                    else
                    {
                        finishCurrentLine = true;
                    }

                    // When the queue empties, the last partly filled line is still emitted.
                    if (segments.Count == 0)
                    {
                        finishCurrentLine = true;
                    }

                    if (finishCurrentLine)
                    {
                        if (current.Count > 0)
                        {
                            // finalise the current line
                            Page.Line line = new Page.Line();

                            foreach (var lineSegment in current)
                            {
                                // ScrollInterval is applied here, so the value in effect when
                                // BuildPage runs is used, not the value at the time the text was
                                // added.
                                lineSegment.ScrollInterval = ScrollInterval;
                                line.AddLineSegment(lineSegment);
                                lineSegment.Line = line;
                            }

                            line.CalculateSize();

                            // shift them up if required
                            if (CentreVertically)
                            {
                                foreach (var lineSegment in current)
                                {
                                    // Centres each segment within the line height. For example,
                                    // with a line 30 high and a segment 20 high, Y becomes y + 5.
                                    lineSegment.Y = y + (line.Size.Y / 2) - lineSegment.Size.Y / 2;
                                }
                            }

                            // add it to the page
                            page.AddLine(line);
                            line.Page = page;
                        }

                        // y advances by lineHeight, which is at least minLineHeight.
                        y += lineHeight;

                        break;
                    }               
                }
            }

            // The pooled builder is returned once, after all lines are built.
            STStringUtil.PushStringBuilder(tmpSB);
            return page;
        }

        /// <summary>
        /// Sets the font used by future calls to AddText (that do not specify a font).
        /// </summary>
        public SpriteFont Font { get; set; }

        /// <summary>
        /// Sets the font colour used by future calls to AddText.
        /// </summary>
        public Color FontColour { get; set; }

        /// <summary>
        /// Sets the colour used by future calls to AddSprite.
        /// </summary>
        public Color SpriteColour { get; set; }

        /// <summary>
        /// Gets or sets the scroll interval to be used for new text segments.
        /// </summary>
        public float ScrollInterval { get; set; }

        /// <summary>
        /// Gets or sets whether the text on lines is centred vertically (default = false).
        /// </summary>
        public bool CentreVertically { get; set; }

        /// <summary>
        /// Adds text to be used to make the page
        /// </summary>
        /// <param name="text">Text to add</param>
        public void AddText(string text)
        {
            AddText(text, Font);
        }

        /// <summary>
        /// Adds text to be used when building the page, using the specified font.
        /// </summary>
        /// <param name="text">Text to add</param>
        /// <param name="font">Font to use for the text</param>
        public void AddText(string text, SpriteFont font)
        {
            // Size is measured now with the given font, so later changes to Font do not affect
            // this segment.
            Page.Line.TextLineSegment segment = new Page.Line.TextLineSegment(font, new StringBuilder(text));
            segment.CalculateSize();
            segments.Add(segment);
        }

        /// <summary>
        /// Adds text to be used when being the page.
        /// </summary>
        /// <param name="text">Text to add</param>
        public void AddText(StringBuilder text)
        {
            // Uses the Font in effect at this call.
            Page.Line.TextLineSegment segment = new Page.Line.TextLineSegment(Font, text);
            segment.CalculateSize();
            segments.Add(segment);
        }

        /// <summary>
        /// Adds a sprite to the page (no form of scaling here, there is no concept of scale in the sprite class)
        /// the sprite will display at its current scale.
        /// </summary>
        /// <param name="sprite">Sprite to add to the page.</param>
        public void AddSprite(Sprite sprite)
        {
            Page.Line.SpriteLineSegment segment = new Page.Line.SpriteLineSegment(sprite);
            segments.Add(segment);
        }

        public void AddTexture(Texture2D texture)
        {
            Page.Line.TextureLineSegment segment = new Page.Line.TextureLineSegment(texture);
            segments.Add(segment);
        }

        public void AddTexture(Texture2D texture, Rectangle source, Vector2 size, Color colour)
        {
            Page.Line.TextureLineSegment segment = new Page.Line.TextureLineSegment(texture, source, size, colour);
            segments.Add(segment);
        }

        public void AddSpriteSheet(SpriteSheet spriteSheet, int frameIndex)
        {
            Page.Line.SpriteSheetLineSegment segment = new Page.Line.SpriteSheetLineSegment(spriteSheet);
            segment.FrameIndex = frameIndex;

            segments.Add(segment);
        }

        /// <summary>
        /// Clears all the text parts which will be used to make the page.
        /// </summary>
        public void Clear()
        {
            segments.Clear();
        }
    }
}
