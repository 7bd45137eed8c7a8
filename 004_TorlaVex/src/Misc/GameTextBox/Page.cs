/*
 * Reveals dialogue a piece at a time: a Page holds Lines, each Line holds LineSegments, and each
 * level moves to its next child once the current child turns inactive. Each Update works only on
 * the current line and, inside it, the current segment, so content appears strictly in the order
 * it was added. Draw walks the same indexes and draws every passed child plus the current one.
 * Finish and ShowAllLines push every index to its end so that everything draws at once, and Reset
 * rewinds the indexes for replay.
 */
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace TorlaVex.Misc.GameTextBox
{
    public class Page
    {
        /// <summary>
        /// Lines are revealed in list order; CurrentLineIndex points into this list.
        /// </summary>
        private List<Line> lines = new List<Line>();

        public Page()
        {
            CurrentLineIndex = 0;
        }

        /// <summary>
        /// Advances at most one line per call; when a line finishes here, the next line is started
        /// on the following call.
        /// </summary>
        public void Update(float timeStep)
        {
            // Using AllLinesShown as the guard also covers an empty page and the index of
            // lines.Count left by ShowAllLines, so lines is never indexed past its end.
            if (AllLinesShown())
                return;

            // Get current line.
            Line line = lines[CurrentLineIndex];

            // Start line if not active.
            if (!line.Active)
                line.Start();

            // Update line.
            line.Update(timeStep);

            // If the line has finished updating, move to next line.
            if (!line.Active)
            {
                // The index must move on as soon as the line goes inactive; otherwise the next
                // call would see an inactive line, call Start, and Start's Reset would replay it
                // from its first segment.
                CurrentLineIndex += 1;
            }
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 drawPosition)
        {
            for (int i = 0; i <= CurrentLineIndex && i < lines.Count; i++)
            {
                Line line = lines[i];
                line.Draw(spriteBatch, drawPosition);
            }
        }

        /// <summary>
        /// Lets a reader skip the scrolling: every line draws complete, and Update stops because
        /// AllLinesShown is now true.
        /// </summary>
        public void ShowAllLines()
        {
            // Set index to end of list to show all lines.
            CurrentLineIndex = lines.Count;

            // Finish each line.
            for (int i = 0; i < lines.Count; i++)
            {
                // Each line in turn finishes its segments, so every text segment shows its full
                // text.
                lines[i].Finish();
            }
        }

        /// <summary>
        /// Appends to the end, so the line is revealed after all lines already added.
        /// </summary>
        public void AddLine(Line line)
        {
            lines.Add(line);
        }

        /// <summary>
        /// CurrentLineIndex is left unchanged, so call Reset afterwards to start again from the
        /// first line.
        /// </summary>
        public void Clear()
        {
            lines.Clear();
        }

        public void Reset()
        {
            // Set to first line.
            CurrentLineIndex = 0;

            // Reset all lines.
            foreach (var line in lines)
            {
                line.Reset();
            }
        }

        /// <summary>
        /// Uses &gt;= instead of ==, so an index equal to lines.Count (after the last line or
        /// ShowAllLines) and an empty page both count as fully shown.
        /// </summary>
        public bool AllLinesShown()
        {
            return CurrentLineIndex >= lines.Count;
        }

        /// <summary>
        /// Each line sums the sizes its segments already hold; segment sizes are not recomputed
        /// here, so segments must be measured first.
        /// </summary>
        public void CalculateSize()
        {
            foreach (var line in lines)
            {
                line.CalculateSize();
            }
        }

        /// <summary>
        /// Forwards the colour to every line, where only segments that carry a Colour take it.
        /// </summary>
        public void SetColour(Color colour)
        {
            foreach (var line in lines)
            {
                line.SetColour(colour);
            }
        }

        /// <summary>
        /// Returns the list itself rather than a copy, so changes made through it affect this page.
        /// </summary>
        public List<Line> Lines { get { return lines; } }

        /// <summary>
        /// Ranges from 0 to lines.Count, where lines.Count means every line has been shown.
        /// </summary>
        public int CurrentLineIndex { get; private set; }
        
        /// <summary>
        /// One row of the page, built from segments that are revealed one after another and drawn
        /// at offsets from the line's Position.
        /// </summary>
        public class Line
        {
            private Vector2 position;
            private Vector2 size;
            /// <summary>
            /// Index of the segment being revealed; segments.Count means all have finished.
            /// </summary>
            private int currentSegmentIndex;

            private List<LineSegment> segments = new List<LineSegment>();

            public Line()
            {
                position = Vector2.Zero;
                size = Vector2.Zero;
            }

            /// <summary>
            /// Does nothing until Start sets Active; each call feeds time to one segment only,
            /// starting that segment first if it has not begun.
            /// </summary>
            public void Update(float timeStep)
            {
                if (!Active)
                    return;

                // A line with no segments has nothing to reveal and ends at once.
                if (currentSegmentIndex >= segments.Count)
                {
                    Active = false;
                    return;
                }

                // Get current line segment.
                LineSegment segment = segments[currentSegmentIndex];

                // Start line segment if it's not active.
                if (!segment.Active)
                    segment.Start();

                // Update line segment.
                segment.Update(timeStep);

                // If the line segment has finished updating, move to next line segment.
                if (!segment.Active)
                {
                    // Moving on once the segment is inactive stops the next call from restarting
                    // it.
                    currentSegmentIndex++;
                }

                // If it's at the end of the last segment, this line is finished.
                if (currentSegmentIndex >= segments.Count)
                {
                    // Checked in the same call, so the line goes inactive on the frame its last
                    // segment ends, and Page.Update moves to the next line on that call.
                    Active = false;
                }
            }

            /// <summary>
            /// drawPosition is a Vector2 passed by value, so adding this line's Position changes
            /// only the local copy that is passed on to the segments.
            /// </summary>
            public void Draw(SpriteBatch spriteBatch, Vector2 drawPosition)
            {
                drawPosition += Position;

                // Draw all the current line segments.
                for (int i = 0; i <= currentSegmentIndex && i < segments.Count; i++)
                {
                    // Segments are drawn up to and including the current one, matching the reveal
                    // order in Update.
                    var segment = segments[i];
                    segment.Draw(spriteBatch, drawPosition);
                }
            }

            /// <summary>
            /// Reset runs before Active is set, so each start replays from the first segment with
            /// every segment's scroll timer zeroed.
            /// </summary>
            public void Start()
            {
                // Reset AND start all segments.
                Reset();
                Active = true;
            }

            /// <summary>
            /// Active is left as it was; when called from Page.ShowAllLines, the page index then
            /// passes this line, so Page.Update no longer reaches it.
            /// </summary>
            public void Finish()
            {
                // Set index to end of list to show all segments.
                currentSegmentIndex = segments.Count;

                // Finish each segment.
                foreach (var segment in segments)
                {
                    segment.Finish();
                }
            }

            public void AddLineSegment(LineSegment segment)
            {
                segments.Add(segment);
            }

            /// <summary>
            /// After the Reset the index is 0 with no segments, so the next active Update ends the
            /// line at once.
            /// </summary>
            public void Clear()
            {
                segments.Clear();
                Reset();
            }

            /// <summary>
            /// Only the segment index and the segments are rewound; Active is set only by Start and
            /// Update.
            /// </summary>
            public void Reset()
            {
                // Start from beginning.
                currentSegmentIndex = 0;

                // Reset all segments.
                foreach (LineSegment segment in segments)
                {
                    // Each segment clears its timer and its Active flag, and a text segment also
                    // empties its shown text.
                    segment.Reset();
                }
            }

            /// <summary>
            /// Width is the sum of the segment widths: for example, segments of width 40 and 60
            /// give 100, however often it is called. Height is the tallest segment.
            /// </summary>
            public void CalculateSize()
            {
                // The height starts at 0, so a line without segments gets size (0, 0).
                float height = 0;
                size.X = 0;

                foreach (LineSegment segment in segments)
                {
                    size.X += segment.Size.X;
                    // Segments of height 20 and 32 give a line height of 32.
                    height = System.Math.Max(height, segment.Size.Y);
                }
                
                size.Y = height;
            }

            /// <summary>
            /// Text and sprite sheet segments take the colour; sprite segments are skipped because
            /// they have no Colour, and texture segments match none of the checks, so they keep
            /// their own.
            /// </summary>
            public void SetColour(Color colour)
            {
                foreach (var segment in segments)
                {
                    if (segment is TextLineSegment)
                        (segment as TextLineSegment).Colour = colour;
                    else if (segment is SpriteLineSegment)
                    {
                    }
                    else if (segment is SpriteSheetLineSegment)
                        (segment as SpriteSheetLineSegment).Colour = colour;
                }
            }

            /// <summary>
            /// Set true only by Start and false only by Update.
            /// </summary>
            public bool Active { get; private set; }
            /// <summary>
            /// Offset of this line from the position the page draws at.
            /// </summary>
            public Vector2 Position { get { return position; } set { position = value; } }
            public Vector2 Size { get { return size; } set { size = value; } }
            public float X { get { return position.X; } set { position.X = value; } }
            public float Y { get { return position.Y; } set { position.Y = value; } }

            public float Width { get { return size.X; } set { size.X = value; } }
            public float Height { get { return size.Y; } set { size.Y = value; } }

            public Page Page { get; set; }
            
            /// <summary>
            /// Lets callers size or inspect the line without reaching the private list.
            /// </summary>
            public int SegmentCount { get { return segments.Count; } }
                        
            /// <summary>
            /// Base for the pieces of a line; subclasses decide how long a segment stays active and
            /// how it draws.
            /// </summary>
            public abstract class LineSegment
            {
                private Vector2 position;
                private Vector2 size;
                /// <summary>
                /// Seconds accumulated while active; Reset sets it back to 0.
                /// </summary>
                protected float scrollTime;

                /// <summary>
                /// Non-text segments stay active for this many seconds, and text segments reveal
                /// one step per interval; 0.2 means five steps a second.
                /// </summary>
                public LineSegment()
                {
                    // Defaults.
                    ScrollInterval = 0.2f;
                }

                /// <summary>
                /// The base segment ends on its first Update after Start.
                /// </summary>
                public virtual void Update(float timeStep)
                {
                    if (Active)
                        Active = false;
                }

                public virtual void Draw(SpriteBatch spriteBatch, Vector2 drawPosition)
                {

                }

                /// <summary>
                /// Overrides must call this so the timer and the Active flag are cleared.
                /// </summary>
                public virtual void Reset()
                {
                    scrollTime = 0;
                    Active = false;
                }

                public virtual void CalculateSize()
                {

                }

                /// <summary>
                /// Only sets the flag; the timer was zeroed earlier by Reset, which Line.Start runs
                /// on every segment.
                /// </summary>
                public void Start()
                {
                    Active = true;
                }

                public virtual void Finish()
                {
                    
                }

                public bool Active { get; protected set; }
                
                public float ScrollInterval { get; set; }

                /// <summary>
                /// Offset from the line's draw position.
                /// </summary>
                public Vector2 Position { get { return position; } set { position = value; } }
                
                public Vector2 Size { get { return size; } set { size = value; } }

                public float X { get { return position.X; } set { position.X = value; } }
                public float Y { get { return position.Y; } set { position.Y = value; } }

                public Line Line { get; set; }
            }

            /// <summary>
            /// Reveals its text character by character, one step per ScrollInterval, and draws only
            /// the revealed part.
            /// </summary>
            public class TextLineSegment : LineSegment
            {
                /// <summary>
                /// text holds the full string; shownText holds the leading part that is drawn.
                /// </summary>
                private StringBuilder text;
                private StringBuilder shownText;

                /// <summary>
                /// Taken from the constructor's argument and used as the end of the reveal.
                /// </summary>
                private int length;

                /// <summary>
                /// Number of leading characters of text that are revealed.
                /// </summary>
                private int currentIndex;

                public TextLineSegment(SpriteFont font, StringBuilder text)
                    : base()
                {
                    this.text = new StringBuilder();
                    shownText = new StringBuilder();

                    // Needs both builders above, because the setter writes into them; Append
                    // copies the caller's contents, so later edits to the argument do not reach
                    // this segment.
                    Text = text;
                    Font = font;

                    Colour = Color.White;

                    // Get length of text for updating and set current index to end, then update which part of the text should be shown.
                    length = text.Length;
                    // Starting at the full length lets a segment that has never been started draw
                    // its whole text.
                    currentIndex = length;
                    UpdateShownText();
                }

                /// <summary>
                /// Example with text "a b" (length 3) and an interval of 0.2: after Reset
                /// currentIndex is 1; a 0.2-second tick raises it to 2, finds the space at index 1,
                /// skips to 3, then clamps it and ends.
                /// </summary>
                public override void Update(float timeStep)
                {
                    if (Active)
                    {
                        scrollTime += timeStep;

                        if (scrollTime >= ScrollInterval)
                        {
                            // Subtracting keeps the leftover time for the next step, but each call
                            // reveals at most one step even if timeStep spans several intervals.
                            scrollTime -= ScrollInterval;

                            currentIndex++;

                            // Space triggers early scroll.
                            if (currentIndex < length)
                            {
                                // Checks the character just revealed, so a space and the character
                                // after it appear in the same step.
                                if (Text[currentIndex - 1] == ' ')
                                    currentIndex++;
                            }

                            // End once text is shown.
                            if (currentIndex >= length)
                            {
                                // The clamp matters because the space skip can push currentIndex
                                // one past length.
                                currentIndex = length;
                                Active = false;
                            }

                            // Update the shown text.
                            UpdateShownText();
                        }
                    }
                }

                public override void Draw(SpriteBatch spriteBatch, Vector2 drawPosition)
                {
                    drawPosition += Position;

                    spriteBatch.DrawString(Font, shownText, drawPosition, Colour);
                }

                /// <summary>
                /// Measures the full text rather than the shown part, so the layout keeps room for
                /// the finished line.
                /// </summary>
                public override void CalculateSize()
                {
                    Size = Font.MeasureString(Text);
                }

                public override void Reset()
                {
                    base.Reset();

                    shownText.Length = 0;
                    // Nothing is drawn after Reset until the first tick, and that tick raises
                    // currentIndex from 1 to 2.
                    currentIndex = 1;
                }

                /// <summary>
                /// The whole text is shown at once, so after Page.ShowAllLines this segment draws
                /// complete.
                /// </summary>
                public override void Finish()
                {
                    currentIndex = length;
                    UpdateShownText();
                    Active = false;
                }

                public override string ToString()
                {
                    return Text.ToString();
                }

                /// <summary>
                /// Rebuilds shownText from the start of text up to currentIndex; every change to
                /// currentIndex is followed by a call to this method.
                /// </summary>
                private void UpdateShownText()
                {
                    shownText.Length = 0;
                    shownText.Concat(text, 0, currentIndex);
                }

                public StringBuilder Text {
                    get { return text; }
                    private set
                    {
                        // Clearing first makes the setter replace the text instead of appending to
                        // it.
                        text.Length = 0;
                        text.Append(value);

                        shownText.Length = 0;
                    }
                }

                public SpriteFont Font { get; private set; }
                public Color Colour { get; set; }
            }

            /// <summary>
            /// Shows a texture region scaled to Size, and stays active for ScrollInterval seconds.
            /// </summary>
            public class TextureLineSegment : LineSegment
            {
                private Rectangle source;

                /// <summary>
                /// Runs the one-argument constructor first, then replaces its whole-texture source
                /// and its white colour and texture size with the values given.
                /// </summary>
                public TextureLineSegment(Texture2D texture, Rectangle source, Vector2 size, Color colour)
                    : this(texture)
                {
                    this.source = source;
                    Colour = colour;
                    Size = size;
                }

                public TextureLineSegment(Texture2D texture)
                    : base()
                {
                    Texture = texture;

                    Destination = new Rectangle();
                    // By default the whole texture is the source.
                    source = new Rectangle(0, 0, texture.Width, texture.Height);
                    Colour = Color.White;
                    Rotation = 0.0f;
                    Origin = Vector2.Zero;
                    Effects = SpriteEffects.None;
                    LayerDepth = 0.0f;

                    // Size
                    Size = new Vector2(texture.Width, texture.Height);
                }

                /// <summary>
                /// Leaves the segment once ScrollInterval seconds have accumulated, whatever the
                /// time step; any leftover time is discarded.
                /// </summary>
                public override void Update(float timeStep)
                {
                    if (Active)
                    {
                        scrollTime += timeStep;

                        if (scrollTime >= ScrollInterval)
                        {
                            Active = false;
                        }
                    }
                }

                /// <summary>
                /// X and Y are added to drawPosition, which already includes the line's offset;
                /// width and height come from Size, truncated to ints, so the source region is
                /// scaled to Size.
                /// </summary>
                public override void Draw(SpriteBatch spriteBatch, Vector2 drawPosition)
                {
                    Rectangle drawDestination = Destination;
                    drawDestination.X = (int)(X + drawPosition.X);
                    drawDestination.Y = (int)(Y + drawPosition.Y);
                    drawDestination.Width = (int)Size.X;
                    drawDestination.Height = (int)Size.Y;

                    spriteBatch.Draw(Texture, drawDestination, source, Colour, Rotation, Origin, Effects, LayerDepth);
                }

                public override void Finish()
                {
                    Active = false;
                }

                /// <summary>
                /// Resets Size to the texture's full dimensions, replacing any size passed to the
                /// longer constructor.
                /// </summary>
                public override void CalculateSize()
                {
                    Size = new Vector2(Texture.Width, Texture.Height);
                }

                public Texture2D Texture { get; private set; }

                public Rectangle Destination { get; set; }

                public Color Colour { get; set; }

                public float Rotation { get; set; }

                public Vector2 Origin { get; set; }

                public SpriteEffects Effects { get; set; }

                public float LayerDepth { get; set; }
            }

            /// <summary>
            /// Shows a single frame of a sprite sheet, chosen by FrameIndex, and stays active for
            /// ScrollInterval seconds.
            /// </summary>
            public class SpriteSheetLineSegment : LineSegment
            {
                public SpriteSheetLineSegment(Graphics.SpriteSheet spriteSheet)
                    : base()
                {
                    SpriteSheet = spriteSheet;

                    Destination = new Rectangle();
                    Colour = Color.White;
                    Rotation = 0.0f;
                    Origin = Vector2.Zero;
                    Effects = SpriteEffects.None;
                    LayerDepth = 0.0f;
                    // The first frame is drawn unless a caller changes FrameIndex.
                    FrameIndex = 0;

                    // Size
                    CalculateSize();
                }

                public override void Update(float timeStep)
                {
                    if (Active)
                    {
                        scrollTime += timeStep;

                        if (scrollTime >= ScrollInterval)
                        {
                            Active = false;
                        }
                    }
                }

                /// <summary>
                /// Draws at the sheet's frame size rather than at Size.
                /// </summary>
                public override void Draw(SpriteBatch spriteBatch, Vector2 drawPosition)
                {
                    Rectangle drawDestination = Destination;
                    drawDestination.X = (int)(X + drawPosition.X);
                    drawDestination.Y = (int)(Y + drawPosition.Y);
                    drawDestination.Width = SpriteSheet.FrameWidth;
                    drawDestination.Height = SpriteSheet.FrameHeight;
                    
                    SpriteSheet.DrawFrame(FrameIndex, drawDestination, Colour, Rotation, Origin, Effects, LayerDepth);
                }

                /// <summary>
                /// Size follows the sheet's frame dimensions, so the line layout matches what Draw
                /// uses.
                /// </summary>
                public override void CalculateSize()
                {
                    Size = new Vector2(SpriteSheet.FrameWidth, SpriteSheet.FrameHeight);
                }

                public override void Finish()
                {
                    Active = false;
                }

                public Graphics.SpriteSheet SpriteSheet { get; private set; }

                public int FrameIndex { get; set; }

                public Rectangle Destination { get; set; }

                public Color Colour { get; set; }

                public float Rotation { get; set; }

                public Vector2 Origin { get; set; }

                public SpriteEffects Effects { get; set; }

                public float LayerDepth { get; set; }
            }

            /// <summary>
            /// Shows a sprite at an offset on the line, and stays active for ScrollInterval
            /// seconds.
            /// </summary>
            public class SpriteLineSegment : LineSegment
            {
                public SpriteLineSegment(Graphics.Sprite sprite)
                    : base()
                {
                    Sprite = sprite;
                    Size = new Vector2(sprite.Width, sprite.Height);
                }

                public override void Update(float timeStep)
                {
                    if (Active)
                    {
                        scrollTime += timeStep;

                        if (scrollTime >= ScrollInterval)
                        {
                            Active = false;
                        }
                    }
                }

                public override void Draw(SpriteBatch spriteBatch, Vector2 drawPosition)
                {
                    // Sprite.Draw here takes only a position and a rotation, with no colour and no
                    // SpriteBatch argument.
                    drawPosition += Position;
                    Sprite.Draw(drawPosition, Rotation);
                }

                public override void CalculateSize()
                {
                    // Matches the size set in the constructor, taken from the sprite's width and
                    // height.
                    Size = new Vector2(Sprite.Width, Sprite.Height);
                }

                public override void Finish()
                {
                    Active = false;
                }

                public Graphics.Sprite Sprite { get; private set; }

                public float Rotation { get; set; }
            }
        }
    }
}
