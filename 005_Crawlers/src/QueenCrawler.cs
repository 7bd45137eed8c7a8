/*
 * Drives the queen, a crawler that, while idle, checks about once a second for a power object on
 * its own cell or an adjacent one and feeds on it. She also walks a found path to a new lair once
 * SetNewLiar succeeds. queenState goes from Idle to Feeding when a pickup starts and back to Idle
 * in PickedUp. It goes to Relocating when a path is found, and back to Idle when the path runs out
 * or is blocked. Each update also reveals the cells around the queen, keeps her ambient sound
 * playing and moves her light. It also updates the six orbiting prongs, which the queen creates,
 * draws and disposes.
 */
using System.Collections.Generic;
using System.Text;
using TorlaVex;
using TorlaVex.Graphics;
using TorlaVex.Misc;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

using Crawlers.Graphics;
using Crawlers.AI;

namespace Crawlers
{
    class QueenCrawler : DungeonCrawler
    {
        /// <summary>
        /// Shared with QueenProng, which draws the prongs in the same colour.
        /// </summary>
        public static Color QUEEN_BASE_COLOUR = Color.Gold;
        
        private enum QueenState
        {
            Idle,
            Relocating,
            Feeding
        }
        /// <summary>
        /// Starts as Idle, the enum's default value.
        /// </summary>
        private QueenState queenState;

        /// <summary>
        /// Running total of the Power taken from each consumed power object; the public setter lets
        /// other code overwrite it.
        /// </summary>
        private int powerConsumed = 0;

        /// <summary>
        /// Null until SetNewLiar first finds a path, so LairXIndex and LairYIndex can be read only
        /// after that.
        /// </summary>
        private WorldCell lairCell;

        private CrawlersPath path;

        /// <summary>
        /// Cell of the power object being fed on, kept so PickedUp can find it again when the
        /// pickup finishes.
        /// </summary>
        private int feedX, feedY;
        /// <summary>
        /// Pickup time per unit of power: with 1, a power of 5 gives a pickUpTime of 5.
        /// </summary>
        private float feedTime = 1f;
        private float timeSinceLastFeedCheck = 0;
        /// <summary>
        /// Idle time between feed attempts; the timer resets after each attempt, whether or not it
        /// found anything.
        /// </summary>
        private float feedCheckPeriod = 1f;

        private PointLight light;

        private List<QueenProng> prongs;

        private STOscillator floatOscillator;

        private Cue queenDeathCue;
        private StringBuilder str;

        private Cue ambientCue;

        public QueenCrawler(GameWorld world, GameGameStateObject gameState)
            : base(world, gameState)
        {
            str = STStringUtil.PopStringBuilder();

            moveTime = 0.5f;

            floatOscillator = new STOscillator();
            // Draw adds the oscillator's Value to the model's height, so the queen bobs slowly.
            floatOscillator.Frequency = 0.125f;
            floatOscillator.Amplitude = 20;

            path = new CrawlersPath(world, gameState.WorldGrid);
            
            renderCommand = world.GetNewQueenRenderCommand();

            light = world.LightSystem.CreateNewPointLight();
            light.Position = new Vector4(0, 100, 50, 0);
            light.Colour = Color.White;
            light.MaxRange = 200;
            light.Falloff = 0.6f;
            light.On = true;
            light.Tag = "Queen";

            // Six prongs at orbit distance 22; each one gets its index so QueenProng can space
            // them evenly.
            int prongCount = 6;
            prongs = new List<QueenProng>(prongCount);

            for (int i = 0; i < prongCount; i++)
            {
                QueenProng prong = new QueenProng(world, gameState, this, 22, i, prongCount);
                prongs.Add(prong);
            }

            ambientCue = world.SoundSystem.GetCue("QueenAmbient");

            queenDeathCue = world.SoundSystem.GetCue("QueenDeath");
        }

        public override void Dispose()
        {
            // Returns the pooled StringBuilder taken in the constructor.
            STStringUtil.PushStringBuilder(str);

            renderCommand.Dispose();

            foreach (QueenProng p in prongs)
            {
                p.Dispose();
            }

            world.LightSystem.RemovePointLight(light);
        }

        public override void Update(GameTime timeStep)
        {
            // A dead queen is frozen: no sound, feeding, movement, prong, light or base update
            // runs.
            if (state == CrawlerState.Dead)
            {
                return;
            }

            // Restarts the ambient loop whenever it has stopped, then keeps its position in step
            // with the queen.
            if (ambientCue == null || ambientCue.IsPlaying == false)
            {
                world.SoundSystem.PlayCue(ref ambientCue, Position);
            }

            if (ambientCue != null && ambientCue.IsPlaying)
            {
                world.SoundSystem.UpdateCue(ambientCue, Position);
            }
            
            float dt = (float)timeStep.ElapsedGameTime.TotalSeconds;

            
            if (queenState == QueenState.Idle)
            {
                // Feeding is tried only while idle; the timer does not run while she is feeding or
                // relocating.
                timeSinceLastFeedCheck += dt;
                if (timeSinceLastFeedCheck > feedCheckPeriod)
                {
                    AttemptFeed();
                    timeSinceLastFeedCheck = 0;
                }
            }
            else if (queenState == QueenState.Relocating && State == CrawlerState.Idle)
            {
                // Relocation advances one cell per FollowPath call, and only while the base
                // crawler State is Idle.
                FollowPath();
            }
            

            // Keeps the area of size 2 around the queen's current cell discovered on every update,
            // wherever she moves.
            gameState.WorldGrid.SetAreaDiscoverd(XIndex, YIndex, 2, true);

            foreach (QueenProng p in prongs)
            {
                p.Update(timeStep);
            }

            // The light stays 100 units above the queen.
            light.X = Position.X;
            light.Y = Position.Y + 100;
            light.Z = Position.Z;

            floatOscillator.Update(dt);
            // While feeding, the oscillator is advanced by another dt, so the bobbing runs at
            // twice the rate.
            if (queenState == QueenState.Feeding)
            {
                floatOscillator.Update(dt);
            }
            base.Update(timeStep);
        }

        public override void Draw(GameTime timeStep)
        {
            // A hidden cell skips drawing the queen and her prongs alike.
            if (gameState.WorldGrid.IsCellHidden(XIndex, YIndex))
            {
                return;
            }

            Color c = QUEEN_BASE_COLOUR;

            if (State == CrawlerState.Dead)
            {
                // A dead queen is tinted 30% of the way from gold to red.
                c = Color.Lerp(c, Color.Red, 0.3f);
            }

            // Rotates to the facing angle and scales to 30, then moves to the queen's position
            // raised by the float offset; this order keeps rotation and scale about the model's
            // own origin.
            Matrix mat = Matrix.CreateRotationY(directionAngle) *
                            Matrix.CreateScale(30) *
                            Matrix.CreateTranslation(Position.X,
                                                            Position.Y + floatOscillator.Value,
                                                            Position.Z);

            renderCommand.World = mat;
            renderCommand.Colour = c.ToVector4();

            world.AddRenderCommand(renderCommand);

            for (int i = 0; i < prongs.Count; i++)
            {
                prongs[i].Draw(timeStep);
            }
        }

        public override void Draw2D()
        {
            base.Draw2D();
        }

        public bool SetNewLiar(Vector3 Position)
        {
            int x, y;
            // Converts the world position to cell indices and uses the index overload.
            gameState.WorldGrid.GetIndexAtPosition(Position, out x, out y);

            return SetNewLiar(x, y);
        }

        public bool SetNewLiar(int x, int y)
        {
            // A feeding queen cannot be sent elsewhere: the call returns false and changes
            // nothing.
            if (queenState == QueenState.Idle || queenState == QueenState.Relocating)
            {
                // The target and its surroundings (size 1) must be passable; otherwise the call
                // returns false with the state unchanged.
                if (!gameState.WorldGrid.IsAreaPassable(x, y, 1))
                {
                    return false;
                }

                if (path.FindPath(Position, x, y))
                {
                    queenState = QueenState.Relocating;
                    lairCell = gameState.WorldGrid.GetCell(x, y);
                    return true;
                }
                else
                {
                    // No path: any relocation in progress is dropped and the queen goes back to
                    // Idle, while lairCell keeps its old value.
                    queenState = QueenState.Idle;
                }
            }

            return false;
        }

        

        public bool IsInLiar()
        {
            // True while idle or feeding, false only while she walks to a new lair.
            return !(queenState == QueenState.Relocating);
        }

        public int PowerConsumed
        {
            get { return powerConsumed; }
            set { powerConsumed = value; }
        }

        public WorldCell LairCell
        {
            get { return lairCell; }
        }

        public int LairXIndex
        {
            get
            {
                return LairCell.XIndex;
            }
        }

        public int LairYIndex
        {
            get
            {
                return LairCell.YIndex;
            }
        }

        private void AttemptFeed()
        {
            // Tries her own cell, then the four orthogonal neighbours, then the four diagonals; ||
            // stops at the first success, so at most one feed starts.
            if (FeedFromCell(XIndex, YIndex)
                    || FeedFromCell(XIndex, YIndex - 1)
                    || FeedFromCell(XIndex, YIndex + 1)
                    || FeedFromCell(XIndex - 1, YIndex)
                    || FeedFromCell(XIndex + 1, YIndex)
                    || FeedFromCell(XIndex - 1, YIndex - 1)
                    || FeedFromCell(XIndex - 1, YIndex + 1)
                    || FeedFromCell(XIndex + 1, YIndex - 1)
                    || FeedFromCell(XIndex + 1, YIndex + 1))
            {
                queenState = QueenState.Feeding;
            }
        }

        private bool FeedFromCell(int x, int y)
        {
            DungeonObject obj = gameState.WorldGrid.PeekDungeonObject(x, y);

            if (obj != null && obj is PowerObject)
            {
                // Pickup time scales with the power held: Power 3 with feedTime 1 gives 3.
                pickUpTime = ((PowerObject)obj).Power * feedTime;

                feedX = x;
                feedY = y;

                PickUp(x, y);

                return true;
            }

            return false;
        }

        protected override void PickedUp()
        {
            // Only pickups started by feeding count, and the object is looked up again at the
            // recorded cell in case it has gone.
            if (queenState == QueenState.Feeding)
            {
                DungeonObject obj = gameState.WorldGrid.PeekDungeonObject(feedX, feedY);

                if (obj != null && obj is PowerObject)
                {
                    PowerObject power = (PowerObject)obj;
                    power.InUse = false;

                    // The power moves into the total and the object is emptied. It is then taken
                    // off the grid, placed on the queen's cell and set to hide.
                    powerConsumed += power.Power;
                    power.Power = 0;
                    gameGameState.RemoveDungeonObjectFromGrid(obj);
                    power.Position = gameGameState.WorldGrid.GetCellCentre(XIndex, YIndex);
                    power.HideWhenStopped();

                    queenState = QueenState.Idle;

                    gameGameState.QueenConsumedPower();
                }
            }
        }

        protected override void CrawlerKilled()
        {
            world.SoundSystem.PlayCue(ref queenDeathCue, Position);
            world.SoundSystem.StopCue(ambientCue);
        }

        public override void KillCrawler()
        {
            // Resetting before the base call drops any feed or relocation in progress;
            // ReviveCrawler resets the same way.
            queenState = QueenState.Idle;

            base.KillCrawler();
        }

        public override void ReviveCrawler()
        {
            queenState = QueenState.Idle;

            base.ReviveCrawler();
        }

        protected void FollowPath()
        {
            // An empty path means the lair has been reached, so the queen goes idle.
            if (path.PathLength > 0)
            {
                WorldCell cell = path.NextCell();

                // If the next cell is blocked, the whole path is dropped and the queen stays where
                // she is.
                if (gameState.WorldGrid.IsCellPassable(cell.XIndex, cell.YIndex))
                {
                    path.RemoveNext();

                    // Offset from the queen's cell to the next path cell, handed to Move.
                    int dirX = cell.GetRelativeXIndex(XIndex);
                    int dirY = cell.GetRelativeYIndex(YIndex);

                    Move(dirX, dirY);
                }
                else
                {
                    path.Clear();

                    queenState = QueenState.Idle;
                }
            }
            else
            {
                queenState = QueenState.Idle;
            }
        }

        private QueenState GetQueenStateFromString(string state)
        {
            switch (state)
            {
                case "Idle":
                    return QueenState.Idle;
                case "Feeding":
                    return QueenState.Feeding;
                case "Relocating":
                    return QueenState.Relocating;
            }

            // Unknown names fall back to Idle.
            return QueenState.Idle;
        }

        public PointLight Light
        {
            get { return light; }
            set { light = value; }
        }
    }
}
