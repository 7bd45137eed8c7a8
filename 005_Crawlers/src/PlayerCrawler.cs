/*
 * Player-controlled crawler. Each Update reads ControlsManager input, merges the held directions
 * into one cardinal or diagonal direction and turns it into a build, dig, move, collect or drop
 * request on the base DungeonCrawler, then lets base.Update carry it out. Carried power is counted
 * in powerCollected and shown by a PowerObject that orbits the player after a collect and is
 * placed on the grid when dropped in the lair. Path finding to the queen is deferred: Update and
 * MoveCompleted only set pathRequiresUpdate, and UpdateAI does the search. Gameplay milestones are
 * reported to the EventManager and the StatsTracker, and a point light follows the player.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Crawlers.Graphics;
using Crawlers.Actions;
using Crawlers.AI;

namespace Crawlers
{
    class PlayerCrawler : DungeonCrawler, IAIAgent
    {
        /// <summary>
        /// Base tint; Draw blends it 30% toward red when dead or toward purple while carrying
        /// power.
        /// </summary>
        public static Color PLAYER_BASE_COLOUR = Color.Green;

        /// <summary>
        /// Four single directions plus the four two-key combinations that Update builds when a
        /// vertical and a horizontal direction are held together.
        /// </summary>
        internal enum PressedDir
        {
            None,
            Left,
            Right,
            Down,
            Up,
            UpLeft,
            UpRight,
            DownLeft,
            DownRight
        }

        /// <summary>
        /// Chase speeds passed to the light: StartLightUp uses the positive value and
        /// StartLightDown the negative one.
        /// </summary>
        private const float LIGHT_UP_SPEED = 0.02f;
        private const float LIGHT_DOWN_SPEED = -0.03f;

        /// <summary>
        /// Collect is only started while powerCollected is below this, so one collect is allowed
        /// before the player must drop.
        /// </summary>
        int maxPower = 1;
        int powerCollected = 0;

        /// <summary>
        /// moveTime as set by the base constructor; MoveCompleted recomputes moveTime from this
        /// each time, so the speed modifier never compounds.
        /// </summary>
        float baseMoveTime;

        bool showPath = false;
        CrawlersPath path;

        /// <summary>
        /// Set when a move completes or the path display is switched on, and cleared by UpdateAI
        /// after the search runs.
        /// </summary>
        bool pathRequiresUpdate = false;

        PathDisplay pathDisplay;

        PointLight light;

        /// <summary>
        /// lastDirPressed is the most recent newly pressed direction; favouredDir decides which
        /// axis wins when a diagonal is held.
        /// </summary>
        PressedDir lastDirPressed = PressedDir.None;
        PressedDir favouredDir = PressedDir.None;

        /// <summary>
        /// Combined direction held this frame, rebuilt from None on every Update.
        /// </summary>
        PressedDir currentHeldDir = PressedDir.None;

        /// <summary>
        /// Direction of the dig in progress; if the held direction differs from it, the old dig is
        /// cancelled before a new one starts.
        /// </summary>
        PressedDir digStartDir = PressedDir.None;

        /// <summary>
        /// Power indicator shared with the game state: it orbits the player while carried and is
        /// put on the grid when dropped.
        /// </summary>
        PowerObject powerObject;

        Cue playerDeathCue;

        public PlayerCrawler(GameWorld world, GameGameStateObject gameState)
            : base(world, gameState)
        {
            path = new CrawlersPath(world, gameState.WorldGrid);
            pathDisplay = new PathDisplay(world, gameState);

            digAbillity = 0.5f;
            buildAbillity = 1f;

            // Captured after the base constructor has set moveTime, so it holds the unmodified
            // move time.
            baseMoveTime = moveTime;

            tintCells = true;

            // Created with zero power and registered with the game state up front; Collected,
            // Dropped and DrainAllPower then reuse this one object.
            powerObject = new PowerObject(world, powerCollected, gameGameState);
            gameGameState.AddDungeonEntity(powerObject);

            renderCommand = world.GetNewPlayerRenderCommand();

            light = world.LightSystem.CreateNewPointLight();
            // Starting position only; Update moves the light to 100 units above the player every
            // frame.
            light.Position = new Vector4(0, 100, 200, 0);
            light.Colour = Color.White;
            light.Falloff = 0.8f;
            light.Tag = "Player";

            playerDeathCue = world.SoundSystem.GetCue("PlayerDeath");
        }

        /// <summary>
        /// The light was created in the constructor, so it is removed from the light system here.
        /// </summary>
        public override void Dispose()
        {
            world.LightSystem.RemovePointLight(light);
        }

        public override void Update(GameTime time)
        {
            float timeStep = (float)time.ElapsedGameTime.TotalSeconds;

            // The light is updated before the death check so a light chase keeps running after the
            // player dies.
            light.Update(timeStep);

            if (State == CrawlerState.Dead)
                return;

            //record the last pressed direction
            if (ControlsManager.PlayerLeftPressed())
                lastDirPressed = PressedDir.Left;
            else if (ControlsManager.PlayerRightPressed())
                lastDirPressed = PressedDir.Right;
            else if (ControlsManager.PlayerUpPressed())
                lastDirPressed = PressedDir.Up;
            else if (ControlsManager.PlayerDownPressed())
                lastDirPressed = PressedDir.Down;

            // With a controller the favoured axis comes from ControlsManager; on keyboard it is
            // the last direction pressed.
            if (ControlsManager.useController)
                favouredDir = ControlsManager.GetPlayerControllerFavouredDir();
            else
                favouredDir = lastDirPressed;

            //record the current held direction
            currentHeldDir = PressedDir.None;
            bool currentDirIsFavoured = false;

            // Right overrides Left, and Up or Down then combines with a horizontal into a
            // diagonal. For example Left+Up gives UpLeft, Left+Right gives Right, and Left+Up+Down
            // gives Down, because UpLeft matches neither horizontal case in the Down block.
            if (ControlsManager.PlayerLeftHeld())
            {
                if (!currentDirIsFavoured)
                    currentDirIsFavoured = (lastDirPressed == PressedDir.Left);

                currentHeldDir = PressedDir.Left;
            }
            if (ControlsManager.PlayerRightHeld())
            {
                if (!currentDirIsFavoured)
                    currentDirIsFavoured = (lastDirPressed == PressedDir.Right);

                currentHeldDir = PressedDir.Right;
            }
            if (ControlsManager.PlayerUpHeld())
            {
                if (!currentDirIsFavoured)
                    currentDirIsFavoured = (lastDirPressed == PressedDir.Up);

                if (currentHeldDir == PressedDir.Left)
                    currentHeldDir = PressedDir.UpLeft;
                else if (currentHeldDir == PressedDir.Right)
                    currentHeldDir = PressedDir.UpRight;
                else
                    currentHeldDir = PressedDir.Up;
            }
            if (ControlsManager.PlayerDownHeld())
            {
                if (!currentDirIsFavoured)
                    currentDirIsFavoured = (lastDirPressed == PressedDir.Down);

                if (currentHeldDir == PressedDir.Left)
                    currentHeldDir = PressedDir.DownLeft;
                else if (currentHeldDir == PressedDir.Right)
                    currentHeldDir = PressedDir.DownRight;
                else
                    currentHeldDir = PressedDir.Down;
            }

            // Build keys act only on a single cardinal direction; a diagonal or no direction
            // builds nothing this frame.
            if (ControlsManager.PlayerAction3Held())
            {
                if (currentHeldDir == PressedDir.Up)
                    BuildUp();
                else if (currentHeldDir == PressedDir.Down)
                    BuildDown();
                else if (currentHeldDir == PressedDir.Left)
                    BuildLeft();
                else if (currentHeldDir == PressedDir.Right)
                    BuildRight();
            }
            else
            {
                // Releasing the build key cancels any build before dig and move are considered.
                CancelBuild();

                if (ControlsManager.PlayerAction1Held())
                {
                    if (digStartDir != currentHeldDir)
                    {
                        CancelDig();
                    }

                    //don't allow dig of edge blocks
                    if (currentHeldDir == PressedDir.Up)
                    {
                        // The target cell is checked first, so the dig request and digStartDir are
                        // only set when the neighbour can be dug; Y-1 is the cell above.
                        if (gameGameState.WorldGrid.IsCellDiggable(XIndex, YIndex - 1))
                        {
                            DigUp();
                            digStartDir = currentHeldDir;
                        }
                    }
                    else if (currentHeldDir == PressedDir.Down)
                    {
                        if (gameGameState.WorldGrid.IsCellDiggable(XIndex, YIndex + 1))
                        {
                            DigDown();
                            digStartDir = currentHeldDir;
                        }
                    }
                    else if (currentHeldDir == PressedDir.Left)
                    {
                        if (gameGameState.WorldGrid.IsCellDiggable(XIndex - 1, YIndex))
                        {
                            DigLeft();
                            digStartDir = currentHeldDir;
                        }
                    }
                    else if (currentHeldDir == PressedDir.Right)
                    {
                        if (gameGameState.WorldGrid.IsCellDiggable(XIndex + 1, YIndex))
                        {
                            DigRight();
                            digStartDir = currentHeldDir;
                        }
                    }
                    else if (currentHeldDir == PressedDir.None)
                    {
                        CancelDig();
                        digStartDir = currentHeldDir;
                    }
                }
                else if (state == CrawlerState.Digging)
                {
                    CancelDig();
                }

                //only move if not digging
                if (state != CrawlerState.Digging)
                {
                    // For a diagonal the favoured axis is tried first, then the other. For example
                    // UpLeft with favouredDir Left and a blocked left cell moves Up; if both cells
                    // are blocked, no move is made.
                    PressedDir newMoveDir = PressedDir.None;

                    switch (currentHeldDir)
                    {
                        case PressedDir.Left:
                            if (CanPlayerPassCell(XIndex - 1, YIndex))
                                newMoveDir = PressedDir.Left;
                            break;
                        case PressedDir.Right:
                            if (CanPlayerPassCell(XIndex + 1, YIndex))
                                newMoveDir = PressedDir.Right;
                            break;
                        case PressedDir.Up:
                            if (CanPlayerPassCell(XIndex, YIndex - 1))
                                newMoveDir = PressedDir.Up;
                            break;
                        case PressedDir.Down:
                            if (CanPlayerPassCell(XIndex, YIndex + 1))
                                newMoveDir = PressedDir.Down;
                            break;
                        case PressedDir.UpLeft:
                            if (favouredDir == PressedDir.Left) // pressed left + up, so favour left
                            {
                                if (CanPlayerPassCell(XIndex - 1, YIndex))
                                    newMoveDir = PressedDir.Left;
                                else if (CanPlayerPassCell(XIndex, YIndex - 1))
                                    newMoveDir = PressedDir.Up;
                            }
                            else //up is favoured
                            {
                                if (CanPlayerPassCell(XIndex, YIndex - 1))
                                    newMoveDir = PressedDir.Up;
                                else if (CanPlayerPassCell(XIndex - 1, YIndex))
                                    newMoveDir = PressedDir.Left;
                            }
                            break;
                        case PressedDir.UpRight:
                            if (favouredDir == PressedDir.Right) // pressed right + up, so favour right
                            {
                                if (CanPlayerPassCell(XIndex + 1, YIndex))
                                    newMoveDir = PressedDir.Right;
                                else if (CanPlayerPassCell(XIndex, YIndex - 1))
                                    newMoveDir = PressedDir.Up;
                            }
                            else //up is favoured
                            {
                                if (CanPlayerPassCell(XIndex, YIndex - 1))
                                    newMoveDir = PressedDir.Up;
                                else if (CanPlayerPassCell(XIndex + 1, YIndex))
                                    newMoveDir = PressedDir.Right;
                            }
                            break;
                        case PressedDir.DownLeft:
                            if (favouredDir == PressedDir.Left) // pressed left + down, so favour left
                            {
                                if (CanPlayerPassCell(XIndex - 1, YIndex))
                                    newMoveDir = PressedDir.Left;
                                else if (CanPlayerPassCell(XIndex, YIndex + 1))
                                    newMoveDir = PressedDir.Down;
                            }
                            else //down is favoured
                            {
                                if (CanPlayerPassCell(XIndex, YIndex + 1))
                                    newMoveDir = PressedDir.Down;
                                else if (CanPlayerPassCell(XIndex - 1, YIndex))
                                    newMoveDir = PressedDir.Left;
                            }
                            break;
                        case PressedDir.DownRight:
                            if (favouredDir == PressedDir.Right) // pressed right + down, so favour right
                            {
                                if (CanPlayerPassCell(XIndex + 1, YIndex))
                                    newMoveDir = PressedDir.Right;
                                else if (CanPlayerPassCell(XIndex, YIndex + 1))
                                    newMoveDir = PressedDir.Down;
                            }
                            else //down is favoured
                            {
                                if (CanPlayerPassCell(XIndex, YIndex + 1))
                                    newMoveDir = PressedDir.Down;
                                else if (CanPlayerPassCell(XIndex + 1, YIndex))
                                    newMoveDir = PressedDir.Right;
                            }
                            break;
                    }

                    if (newMoveDir != PressedDir.None)
                    {
                        // Any pending dig or build is cancelled before the move is requested.
                        CancelAll();

                        switch (newMoveDir)
                        {
                            case PressedDir.Left:
                                MoveLeft();
                                break;
                            case PressedDir.Right:
                                MoveRight();
                                break;
                            case PressedDir.Up:
                                MoveUp();
                                break;
                            case PressedDir.Down:
                                MoveDown();
                                break;
                        }
                    }
                }

                //only if idle can we collect power
                if (State == CrawlerState.Idle && !MoveRequested())
                {
                    if (ControlsManager.PlayerAction2Held())
                    {
                        // A drop needs carried power and the player standing in the lair; dropTime
                        // is reset just before Drop is called.
                        if (powerCollected > 0 && gameGameState.IsPlayerInLair())
                        {
                            dropTime = 0;
                            Drop();
                        }
                    }
                    else if (ControlsManager.PlayerAction1Held())
                    {
                        // The dig key also collects, but only here, when no dig is running and the
                        // player carries less than maxPower.
                        if (powerCollected < maxPower)
                        {
                            Collect();
                        }
                    }
                }
            }

            // Releasing the dig/collect key cancels every pending action, including a collect
            // started this frame.
            if (ControlsManager.PlayerAction1Released())
            {
                CancelAll();
            }

            if (ControlsManager.PlayerShowPathPressed())
            {
                // Turning the display on schedules a fresh path search, because UpdateAI only
                // searches when pathRequiresUpdate is set.
                showPath = !showPath;
                if (showPath)
                    pathRequiresUpdate = true;
            }
            
            //set a sheild around the player so deep holes are revealed, just cause the player is awesome :)
            gameGameState.WorldGrid.SetAreaDiscoverd(XIndex, YIndex, 2, true);

            // The light tracks the player's position, offset 100 units up on Y.
            light.X = Position.X;
            light.Y = Position.Y + 100;
            light.Z = Position.Z;

            // Runs after all requests above so the base class carries them out this frame; a dead
            // player returns early and skips it.
            base.Update(time);
        }

        /// <summary>
        /// The path search runs here, not in Update, and only once for each time pathRequiresUpdate
        /// is set.
        /// </summary>
        public override void UpdateAI(float timeStep)
        {
            if (pathRequiresUpdate)
            {
                UpdatePath();
                pathRequiresUpdate = false;
            }
        }

        public override void Draw(GameTime timeStep)
        {

            Color c = PLAYER_BASE_COLOUR;

            if (State == CrawlerState.Dead)
                c = Color.Lerp(c, Color.Red, 0.3f);
            else if (powerCollected > 0)
                c = Color.Lerp(c, Color.Purple, 0.3f);

            // Rotates by the facing angle, scales by 10 and then moves to the player's position.
            // The local name shadows the world field, which is why this.world is used below.
            Matrix world = Matrix.CreateRotationY(directionAngle) * Matrix.CreateScale(10.0f) * Matrix.CreateTranslation(Position.X, Position.Y, Position.Z);

            renderCommand.World = world;
            renderCommand.Colour = c.ToVector4();

            this.world.AddRenderCommand(renderCommand);

            if (showPath)
                pathDisplay.Draw();
        }

        public override void Draw2D()
        {
            base.Draw2D();
        }

        public void StartLightUp()
        {
            light.StartLightChase(LIGHT_UP_SPEED);
        }

        public void StartLightDown()
        {
            light.StartLightChase(LIGHT_DOWN_SPEED);
        }

        /// <summary>
        /// Only the count changes here; what the level does with it is left to other code.
        /// </summary>
        public void AddPower(int amount)
        {
            //increment power collected, the level will take care of the rest
            powerCollected += amount;
        }

        /// <summary>
        /// The amount is reported to the game state before powerCollected is zeroed, so the state
        /// receives the real drained amount.
        /// </summary>
        public void DrainAllPower()
        {
            gameGameState.PlayerPowerDrained(powerCollected); //tell the state object

            powerCollected = 0;

            powerObject.SetOrbitTarget(null);

            //hide the power object
            powerObject.Hide();
        }

        /// <summary>
        /// A cell counts as passable for the player only if the grid allows it and the queen is not
        /// standing in it.
        /// </summary>
        private bool CanPlayerPassCell(int x, int y)
        {
            return gameGameState.WorldGrid.IsCellPassable(x, y) && !gameGameState.IsQueenInCell(x, y);
        }

        /// <summary>
        /// Counts the amount, records it in the stats, sets the indicator to 1 and makes it orbit
        /// the player before raising the collected-power event.
        /// </summary>
        protected override void Collected(int amount)
        {
            AddPower(amount);

            world.StatsTracker.EnergyCollected(amount);

            //start the collected power process
            powerObject.Power = 1;

            powerObject.SetOrbitTarget(this);

            gameGameState.EventManager.TriggerPlayerCollectedPower();
        }

        /// <summary>
        /// The indicator takes the carried amount before powerCollected is zeroed, then stops
        /// orbiting and is placed on the grid at the player's position.
        /// </summary>
        protected override void Dropped()
        {
            powerObject.SetOrbitTarget(null);
            powerObject.Power = powerCollected;
            gameGameState.AddDungeonObjectToGrid(powerObject);
            powerCollected = 0;

            powerObject.Position = Position;
        }

        public override void DigComplete()
        {
            //stats tracker
            gameGameState.EventManager.TriggerPlayerDug();
            world.StatsTracker.CellDug();
        }

        /// <summary>
        /// moveTime becomes baseMoveTime × (1 + 0.8 × modifier); with base 0.5 and modifier 0.5
        /// that is 0.5 × 1.4 = 0.7, and a modifier of 0 restores the base time.
        /// </summary>
        protected override void MoveCompleted()
        {
            //update path on next frame
            pathRequiresUpdate = true;

            moveTime = baseMoveTime + (0.8f * baseMoveTime * ControlsManager.GetPlayerSpeedModifier());

            world.StatsTracker.PlayerMoved();
        }

        /// <summary>
        /// Looks at the object in the player's cell and adds its power only when it is a
        /// PowerObject.
        /// </summary>
        protected override void PickedUp()
        {
            //check if there is an energy underneath the player
            DungeonObject obj = gameGameState.GetDungeonObject(Position);

            if (obj != null && obj is PowerObject)
            {
                AddPower(((PowerObject)obj).Power);

                gameGameState.EventManager.TriggerPlayerCollectedPower();
            }
        }
      
        protected override void CrawlerKilled()
        {
            world.SoundSystem.PlayCue(ref playerDeathCue, Position);

            world.StatsTracker.PlayerDeath();
        }

        /// <summary>
        /// showPath takes the search result, so when no path to the queen is found the display
        /// switches itself off.
        /// </summary>
        private void UpdatePath()
        {
            if (showPath)
            {
                showPath = FindPath(gameGameState.Queen.XIndex, gameGameState.Queen.YIndex);
                List<WorldCell> pathCells = path.PathCells;
                pathDisplay.UpdateNodes(ref pathCells);
            }
        }

        /// <summary>
        /// The goal comes first and the player's own cell is the start; returns whether a path was
        /// found.
        /// </summary>
        public bool FindPath(int goalX, int goalY)
        {
            return path.FindPath(goalX, goalY, XIndex, YIndex);
        }

        public int PowerCollected
        {
            get { return powerCollected; }
        }

        public PointLight Light
        {
            get { return light; }
        }
    }
}
