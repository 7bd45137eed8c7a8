/*
 * Drives a grid-bound agent through one state machine. Move, DigCell, BuildCell, Collect, Drop and
 * PickUp only start while the crawler is Idle; each records a target cell, resets the shared timer
 * and switches state. Update then adds the frame's elapsed seconds until that state's duration is
 * reached, applies the result to the world grid, calls a virtual hook for subclasses and returns
 * to Idle. Directional move requests are latched flags consumed by the next active Update, and
 * spare time from a finished step is carried into a chained one. Completed steps feed a bounded
 * visited-cell history that NextCellComparison uses to rank unvisited cells first.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using TorlaVex;
using Crawlers.Graphics;
using TorlaVex.Collections;
using TorlaVex.PathFinding;
using TorlaVex.Misc;
using Crawlers.AI;

namespace Crawlers
{
    /// <summary>
    /// Basic obejct for an agent that can move around and 
    /// dig, build and collect tressure cells from the game world
    /// </summary>
    class DungeonCrawler : GameEntity, IAIAgent
    {
        #region Nested Types

        /// <summary>
        /// Dead is 0, the enum's default value, but the state field below starts at Idle.
        /// </summary>
        public enum CrawlerState
        {
            Dead = 0,
            Idle,
            Moving,
            Digging,
            Building,
            Collecting,
            Dropping,
            PickingUp,
        }

        #endregion

        #region Fields

        /// <summary>
        /// Keeps track of the current state the crawler is in
        /// </summary>
        protected CrawlerState state = CrawlerState.Idle;  
        
        /// <summary>
        /// The time required to move
        /// </summary>
        protected float moveTime = 0.1f;               
  
        /// <summary>
        /// The time taken so far
        /// </summary>
        float timeTaken;            

        /// <summary>
        /// Sets the visited-history queue's size at construction and is the bound UpdateMove trims
        /// the history to; 10 completed steps by default.
        /// </summary>
        private int maxVisitedCells = 10;

        /// <summary>
        /// Multiplier on a cell's dig difficulty: DigCell sets digTime to this times the
        /// difficulty, so 1 uses the difficulty directly as seconds and 2 doubles it.
        /// </summary>
        protected float digAbillity = 1;
        /// <summary>
        /// Copied straight into buildTime, so every build takes this many seconds whatever the
        /// cell.
        /// </summary>
        protected float buildAbillity = 1;
        /// <summary>
        /// Seconds a collect takes; dropTime is likewise seconds, and pickUpTime is scaled by the
        /// object's PickUpMultiplier when a pick-up starts.
        /// </summary>
        protected float collectTime = 1;
        protected float dropTime = 1;
        protected float pickUpTime = 1;
        
        /// <summary>
        /// Set by every command that starts an action; the completion branches in Update read these
        /// to decide which grid cell to change.
        /// </summary>
        protected int targetX;          //Indices for the grid cell currently
        protected int targetY;          // being... whatevered
 
        
        /// <summary>
        /// currentDirection holds a Direction constant, while directionAngle is the heading that
        /// Update turns toward targetAngle a step at a time.
        /// </summary>
        protected int currentDirection;      //Angles (including current and target) to rotate the crawler
        protected float directionAngle;

        protected float targetAngle;

        #region Movement 
  
        /// <summary>
        /// Latched by MoveLeft, MoveUp, MoveRight and MoveDown; when several are set in one frame,
        /// left wins, then up, right and down.
        /// </summary>
        private bool moveLeft;             
        private bool moveUp;               
        private bool moveRight;            
        private bool moveDown;

        #endregion

        private Vector3 targetPosition;    //Position on X and Z 
        private Vector3 startPosition;     // in world space the
        /// <summary>
        /// Velocity in world units per second, set by Move; only its X and Z are ever assigned.
        /// </summary>
        private Vector3 positionChange;    // crawler is moving

        /// <summary>
        /// Cells reached by completed moves, added by UpdateMove, trimmed to MaxVisitedCells, read
        /// by HasVisitedCell and cleared on death.
        /// </summary>
        private STQueue<WorldCell> lastVistedCells;

        protected float digTime;        //Times to dig/build a cell.  Can be changed to alter the difficulty
        protected float buildTime;     // or acceleration of the process
        /// <summary>
        /// pickUpTime times the object's PickUpMultiplier, fixed when the pick-up starts.
        /// </summary>
        protected float timeToPickUp;  

        /// <summary>
        /// When false, SetTargetCellTintAmount does nothing, so dig and build progress is not shown
        /// on cells.
        /// </summary>
        protected bool tintCells;
        protected RenderCommand renderCommand;

        /// <summary>
        /// Looked up once by name in the constructor and reused for every action; PlayCue takes
        /// them by ref.
        /// </summary>
        Cue diggingCue;
        Cue buildingCue;
        Cue collectingCue;
        Cue collectionCompleteCue;

        #endregion

        
        #region Constructors

        /// <summary>
        /// The history queue is sized from maxVisitedCells' starting value; a later MaxVisitedCells
        /// change only affects trimming.
        /// </summary>
        public DungeonCrawler(GameWorld world, GameGameStateObject gameState) :
            base(world, gameState)
        {
            this.world = world;
            targetPosition = Vector3.Zero;
            startPosition = Vector3.Zero;

            lastVistedCells = new STQueue<WorldCell>(maxVisitedCells);

            diggingCue = world.SoundSystem.GetCue("Digging");
            collectionCompleteCue = world.SoundSystem.GetCue("CollectionComplete");
            collectingCue = world.SoundSystem.GetCue("Collecting");
            buildingCue = world.SoundSystem.GetCue("Building");
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Advances the current timed action by the frame's elapsed seconds, then acts on a latched
        /// move request if the crawler is Idle, including when it became Idle earlier in this same
        /// call. Everything but the heading turn is skipped while inactive.
        /// </summary>
        public override void Update(GameTime timeStep)
        {
            if (active)
            {
                float elapsedTime= (float)timeStep.ElapsedGameTime.TotalSeconds;
                float timeRem = 0.0f;   //If the crawler moves and takes less than elapsedTime,
                //then this is stored in timeRem

                if (state == CrawlerState.Moving)
                {
                    // Time is added before UpdateMove so the step's completion check already
                    // includes this frame.
                    timeTaken += elapsedTime;
                    UpdateMove(elapsedTime, ref timeRem);
                }
                else if (state == CrawlerState.Digging)
                {
                    world.SoundSystem.UpdateCue(diggingCue, this.Position);
                    timeTaken += elapsedTime;

                    // Example: digAbillity 1 and difficulty 2 give digTime 2; after 0.5 s the tint
                    // is 0.25, and on the update where timeTaken reaches 2 the cell becomes Empty.
                    if (timeTaken >= digTime)
                    {
                        // The tint is cleared and DigComplete runs before the cell is set Empty,
                        // so an override sees the cell before it changes.
                        SetTargetCellTintAmount(0);
                        DigComplete();
                        world.SoundSystem.StopCue(diggingCue);
                        gameState.WorldGrid.SetCellState(targetX, targetY,
                            WorldCell.CellState.Empty);
                        state = CrawlerState.Idle;
                    }
                    else
                    {
                        SetTargetCellTintAmount(timeTaken / digTime);

                        // Replays the dig sound if it ended while digging goes on.
                        if(diggingCue.IsStopped)
                        {
                            world.SoundSystem.PlayCue(ref diggingCue, this.Position);
                        }
                    }
                }
                else if (state == CrawlerState.Building)
                {
                    world.SoundSystem.UpdateCue(buildingCue, this.Position);
                    timeTaken += elapsedTime;

                    if (timeTaken >= buildTime)
                    {
                        SetTargetCellTintAmount(0);
                        
                        world.SoundSystem.StopCue(buildingCue);
                        // A finished build turns the Empty target back into Earth.
                        gameState.WorldGrid.SetCellState(targetX, targetY,
                            WorldCell.CellState.Earth);
                        state = CrawlerState.Idle;
                    }
                    else
                    {
                        SetTargetCellTintAmount(timeTaken / buildTime);
                    }
                }
                else if (state == CrawlerState.Collecting)
                {
                    world.SoundSystem.UpdateCue(collectingCue, this.Position);
                    timeTaken += elapsedTime;
                    
                    if (timeTaken >= collectTime)
                    {
                        world.SoundSystem.StopCue(collectingCue);
                        world.SoundSystem.PlayCue(ref collectionCompleteCue, Position); 
                        // The collect value is read before the cell is emptied; swapping these two
                        // steps would read an Empty cell's value instead.
                        Collected(gameState.WorldGrid.GetCellCollectValue(targetX, targetY));

                        gameState.WorldGrid.SetCellState(targetX, targetY,
                            WorldCell.CellState.Empty);
                        state = CrawlerState.Idle;
                    }
                    else
                    {
                        if (collectingCue.IsStopped)
                        {
                            world.SoundSystem.PlayCue(ref collectingCue, Position);
                        }
                    }
                }
                else if (state == CrawlerState.Dropping)
                {
                    timeTaken += elapsedTime;

                    // The drop itself is left to the Dropped override; this class only times it.
                    if (timeTaken >= dropTime)
                    {
                        Dropped();
                        state = CrawlerState.Idle;
                    }
                }
                else if(state == CrawlerState.PickingUp)
                {
                    timeTaken += elapsedTime;

                    // As with dropping, the effect lives in the PickedUp override.
                    if (timeTaken >= timeToPickUp)
                    {
                        PickedUp();
                        state = CrawlerState.Idle;
                    }
                }

                //Act on any move requests here
                if (state == CrawlerState.Idle)
                {
                    // Spare time from a step that finished above is carried into the new one: with
                    // moveTime 0.1, timeTaken 0.08 and a 0.05 s frame, the step ends with timeRem
                    // 0.03, Move resets timeTaken to 0, and UpdateMove advances the new step by
                    // 0.03 s.
                    if (moveLeft)
                    {
                        if (Move(XIndex - 1, YIndex))
                        {
                            timeTaken += timeRem;
                            timeRem = 0;
                            UpdateMove(timeTaken, ref timeRem);
                        }
                    }
                    else if (moveUp)
                    {
                        if (Move(XIndex, YIndex - 1))
                        {
                            timeTaken += timeRem;
                            timeRem = 0;
                            UpdateMove(timeTaken, ref timeRem);
                        }
                    }
                    else if (moveRight)
                    {
                        if (Move(XIndex + 1, YIndex))
                        {
                            timeTaken += timeRem;
                            timeRem = 0;
                            UpdateMove(timeTaken, ref timeRem);
                        }
                    }
                    else if (moveDown)
                    {
                        if (Move(XIndex, YIndex + 1))
                        {
                            timeTaken += timeRem;
                            timeRem = 0;
                            UpdateMove(timeTaken, ref timeRem);
                        }
                    }
                }

                // Cleared on every active update whether acted on or not, so a request made while
                // busy is dropped and must be repeated; while inactive the flags stay set.
                moveLeft = false;
                moveUp = false;
                moveRight = false;
                moveDown = false;

                // Marks the cell at the back of the history as changed on the grid on every active
                // update.
                if (lastVistedCells.Count > 0)
                {
                    WorldCell cell = lastVistedCells.Back();
                    gameState.WorldGrid.SetCellChanged(cell.XIndex, cell.YIndex);
                }
            }

            // Runs even while inactive, turning directionAngle toward targetAngle with a 10-degree
            // step passed to STMaths.GetRotatedAngle.
            directionAngle = STMaths.GetRotatedAngle(directionAngle, targetAngle, 
                MathHelper.ToRadians(10));
        }

        /// <summary>
        /// Hooks for subclasses, called by Update when a timed action completes; Collected receives
        /// the target cell's collect value.
        /// </summary>
        protected virtual void Collected(int amount)
        {
            
        }

        protected virtual void Dropped()
        {

        }

        protected virtual void PickedUp()
        {

        }

        /// <summary>
        /// Called from UpdateMove after the position snaps to the target and the history is
        /// updated.
        /// </summary>
        protected virtual void MoveCompleted()
        {
            
        }

        /// <summary>
        /// Called once per death by KillCrawler, after the state is Dead and the history is
        /// cleared.
        /// </summary>
        protected virtual void CrawlerKilled()
        {

        }

        /// <summary>
        /// Callers pass a progress fraction from 0 toward 1, or 0 to clear the tint when an action
        /// ends or is cancelled.
        /// </summary>
        private void SetTargetCellTintAmount(float amount)
        {
            if (tintCells)
            {
                gameState.WorldGrid.GetCell(targetX, targetY).TintAmount = amount;
            }
        }

        /// <summary>
        /// A second call on a dead crawler does nothing, so CrawlerKilled runs once per death.
        /// </summary>
        public virtual void KillCrawler()
        {
            if (state != CrawlerState.Dead)
            {
                SetTargetCellTintAmount(0);

                // The cancels run before the state becomes Dead because each one only acts while
                // the crawler is in its own state.
                this.CancelBuild();
                this.CancelCollect();
                this.CancelDig();
                this.CancelDrop();
                this.CancelPickUp();

                state = CrawlerState.Dead;

                // A revived crawler therefore starts with no visited cells.
                lastVistedCells.Clear();

                CrawlerKilled();
            }
        }

        /// <summary>
        /// Only a dead crawler is revived, straight to Idle; position, target and timers are left
        /// as they were.
        /// </summary>
        public virtual void ReviveCrawler()
        {
            if (state == CrawlerState.Dead)
            {
                state = CrawlerState.Idle;
            }
        }

        /// <summary>
        /// Updates the position of the crawler while moving
        /// </summary>
        /// <param name="time">Elapsed time, if move uses all of this, no time is wrapped</param>
        /// <param name="timeRemainder">Time not used will be wrapped up in this value</param>
        private void UpdateMove(float time, ref float timeRemainder)
        {
            // Completion compares the accumulated timeTaken with moveTime; the time argument only
            // sets how far the position advances.
            if(timeTaken > moveTime)
            {
                // Spare time past moveTime is handed back so Update can spend it on a chained
                // move.
                timeRemainder = timeTaken - moveTime;
                state = CrawlerState.Idle;
                // Snapping to the target removes any overshoot or drift left by the incremental
                // steps.
                Position = targetPosition;
                lastVistedCells.Enqueue(gameState.WorldGrid[XIndex, YIndex]);

                // A loop rather than one dequeue, so lowering MaxVisitedCells is applied fully on
                // the next completed move.
                while (lastVistedCells.Count > MaxVisitedCells)
                {
                    lastVistedCells.Dequeue();
                }

                MoveCompleted();
            }
            else
            {
                // Linear advance: the velocity set by Move times the seconds given.
                Position += positionChange * time;
            }
        }

        /// <summary>
        /// True while a request is latched and not yet cleared by Update.
        /// </summary>
        protected bool MoveRequested()
        {
            return moveLeft || moveUp || moveRight || moveDown;
        }

        /// <summary>
        /// Sort comparison: a visited cell ranks after an unvisited one, so an ascending sort lists
        /// unvisited cells first; two visited or two unvisited cells compare equal.
        /// </summary>
        public int NextCellComparison(WorldCell cell1, WorldCell cell2)
        {
            bool visited1 = this.HasVisitedCell(cell1);
            bool visited2 = this.HasVisitedCell(cell2);

            int scale1 = 0;
            int scale2 = 0;

            if (visited1)
            {
                scale1++;
            }
            if (visited2)
            {
                scale2++;
            }

            if (scale1 < scale2)
            {
                return -1;
            }
            else if (scale1 > scale2)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Checks only the bounded history, so a cell whose visits have all been trimmed counts as
        /// unvisited.
        /// </summary>
        public bool HasVisitedCell(WorldCell cell)
        {
            return lastVistedCells.Contains(cell);
        }

        /// <summary>
        /// Uses the target position to determine the current direction of 
        /// the crawler
        /// </summary>
        private void UpdateCrawlerDirection()
        {
            // Neighbours across the wrapping edge differ by more than one: with XIndex 0 and
            // targetX 19, xDiff is 19, so it becomes -1 and the crawler faces left.
            int xDiff = targetX - XIndex;

            //Check to see if we have wrapped around
            if (Math.Abs(xDiff) > 1)
            {
                if (targetX > XIndex)
                {
                    xDiff = -1;
                }
                else
                {
                    xDiff = 1;
                }
            }

            int yDiff = targetY - YIndex;

            //Check to see if we have wrapped around
            if (Math.Abs(yDiff) > 1)
            {
                if (targetY > YIndex)
                {
                    yDiff = -1;
                }
                else
                {
                    yDiff = 1;
                }
            }

            // X is checked first, so a diagonal target faces sideways.
            if (xDiff < 0)
            {
                // Angles: right 0, up Pi/2, left Pi, down 3Pi/2; a target equal to the current
                // cell leaves direction and angle unchanged.
                currentDirection = Direction.Left;
                targetAngle = MathHelper.Pi;
            }
            else if (xDiff > 0)
            {
                currentDirection = Direction.Right;
                targetAngle = 0;
            }
            else if (yDiff < 0)
            {
                currentDirection = Direction.Up;
                targetAngle = MathHelper.PiOver2;
            }
            else if (yDiff > 0)
            {
                currentDirection = Direction.Down;
                targetAngle = (MathHelper.PiOver2) + MathHelper.Pi;
            }
        }

        /// <summary>
        /// Starts a one-cell step only when Idle and the target cell has a centre and is passable;
        /// otherwise it returns false and no move starts.
        /// </summary>
        protected bool Move(int x, int y)
        {
            if (state == CrawlerState.Idle)
            {
                if(gameState.WorldGrid.GetCellCentre(x, y, ref targetPosition)
                    && gameState.WorldGrid.IsCellPassable(x, y))
                {
                    startPosition = this.Position;

                    float xDiff = targetPosition.X - startPosition.X;
                    float zDiff = targetPosition.Z - startPosition.Z;


                    // Velocity is distance over moveTime: a 2-unit gap with moveTime 0.1 gives 20
                    // units per second, covering the gap in exactly moveTime.
                    positionChange.X = xDiff / moveTime;
                    positionChange.Z = zDiff / moveTime;

                    //But consider if we need to wrap a move that simple move
                    //past the edge of the world
                    if (x < 0 || y < 0)
                    {
                        // Velocity was already computed toward the unwrapped centre, so the
                        // crawler slides past the edge and UpdateMove then snaps it to the wrapped
                        // cell's centre.
                        gameState.WorldGrid.WrapIndices(ref x, ref y);
                        gameState.WorldGrid.GetCellCentre(x, y, ref targetPosition);
                    }

                    targetX = x;
                    targetY = y;
                    // Runs after wrapping so the direction is worked out from the wrapped indices.
                    UpdateCrawlerDirection();

                    // Reset here; Update may then add carried-over time to it.
                    timeTaken = 0f;
                    state = CrawlerState.Moving;
                    return true;
                }
            }

            return false;
        }

        public virtual void DigComplete()
        {

        }

        /// <summary>
        /// Does nothing unless Idle and the cell is diggable; the duration depends on both this
        /// crawler's ability and the cell's difficulty.
        /// </summary>
        public void DigCell(int x, int y)
        {
            if (state == CrawlerState.Idle )
            {
                if (gameState.WorldGrid.IsCellDiggable(x, y))
                {
                    targetX = x;
                    targetY = y;
                    UpdateCrawlerDirection();

                    timeTaken = 0f;
                    digTime = this.digAbillity * gameState.WorldGrid.GetCellDigDifficulty(x, y);
                    state = CrawlerState.Digging;

                    world.SoundSystem.PlayCue(ref diggingCue, this.Position);
                }
            }
        }

        public void CancelDig()
        {
            if (state == CrawlerState.Digging)
            {
                diggingCue.Stop(AudioStopOptions.AsAuthored);
                state = CrawlerState.Idle;
                SetTargetCellTintAmount(0);
            }
        }

        /// <summary>
        /// Only an Empty target can be built on, and the build takes buildAbillity seconds
        /// regardless of the cell.
        /// </summary>
        public void BuildCell(int x, int y)
        {
            if (state == CrawlerState.Idle)
            {
                if (gameState.WorldGrid.GetCellState(x, y) == WorldCell.CellState.Empty)
                {

                    world.SoundSystem.PlayCue(ref buildingCue, Position);

                    targetX = x;
                    targetY = y;
                    UpdateCrawlerDirection();

                    timeTaken = 0f;
                    buildTime = buildAbillity;
                    state = CrawlerState.Building;
                }
            }
        }

        public void CancelBuild()
        {
            if (state == CrawlerState.Building)
            {
                world.SoundSystem.StopCue(buildingCue);
                state = CrawlerState.Idle;
                SetTargetCellTintAmount(0);
            }
        }

        /// <summary>
        /// Unlike dig and build, collecting does not turn the crawler toward its target.
        /// </summary>
        public void Collect(int x, int y)
        {
            if (state == CrawlerState.Idle)
            {
                if (gameState.WorldGrid.IsCellCollectable(x, y))
                {
                    world.SoundSystem.PlayCue(ref collectingCue, Position);

                    targetX = x;
                    targetY = y;

                    timeTaken = 0;
                    state = CrawlerState.Collecting;
                }
            }
        }

        public void CancelCollect()
        {
            if (state == CrawlerState.Collecting)
            {
                world.SoundSystem.StopCue(collectingCue);
                state = CrawlerState.Idle;
            }
        }

        /// <summary>
        /// Starts only if the target holds no dungeon object; the crawler does not turn.
        /// </summary>
        public void Drop(int x, int y)
        {
            if (state == CrawlerState.Idle)
            {
                if (!gameState.WorldGrid.CellHasDungeonObject(x, y))
                {
                    targetX = x;
                    targetY = y;

                    timeTaken = 0;
                    state = CrawlerState.Dropping;
                }
            }
        }

        public void CancelDrop()
        {
            if (state == CrawlerState.Dropping)
            {
                state = CrawlerState.Idle;
            }
        }

        public void CancelPickUp()
        {
            if (state == CrawlerState.PickingUp)
            {
                // The object is free for any crawler to pick up again.
                if (gameState.WorldGrid.CellHasDungeonObject(targetX, targetY))
                {
                    gameState.WorldGrid.PeekDungeonObject(targetX, targetY).InUse = false;
                }
                state = CrawlerState.Idle;
            }
        }

        public void PickUp(int x, int y)
        {
            if (state == CrawlerState.Idle)
            {
                if (gameState.WorldGrid.CellHasDungeonObject(x, y))
                {
                    DungeonObject obj = gameState.WorldGrid.PeekDungeonObject(x, y);

                    // InUse is set straight away so another crawler cannot start picking up the
                    // same object. CancelPickUp clears it.
                    if (obj.CanBePickedUp() && !obj.InUse)
                    {
                        // Example: pickUpTime 1 and a multiplier of 3 give a 3-second pick-up.
                        timeToPickUp = pickUpTime * obj.PickUpMultiplier;
                        targetX = x;
                        targetY = y;

                        timeTaken = 0;
                        state = CrawlerState.PickingUp;

                        obj.InUse = true;
                    }
                }
            }
        }

        /// <summary>
        /// Only the cancel matching the current state acts, so the crawler ends Idle unless it was
        /// Moving or Dead.
        /// </summary>
        public void CancelAll()
        {
            this.CancelDig();
            this.CancelBuild();
            this.CancelCollect();
            this.CancelDrop();
            this.CancelPickUp();
        }

        #region Overloads

        /// <summary>
        /// These overloads act on the crawler's own cell.
        /// </summary>
        public void Collect()
        {
            Collect(XIndex, YIndex);
        }

        public void Drop()
        {
            Drop(XIndex, YIndex);
        }

        public void PickUp()
        {
            PickUp(XIndex, YIndex);
        }

        #region Movement Commands

        #region Move Overloads

        /// <summary>
        /// Only latches a request; the step starts in the next active Update if the crawler is Idle
        /// then.
        /// </summary>
        public void MoveUp()
        {
            moveUp = true;
        }

        public void MoveDown()
        {
            moveDown = true;
        }

        public void MoveLeft()
        {
            moveLeft = true;
        }

        public void MoveRight()
        {
            moveRight = true;
        }

        #endregion

        #region Dig Overloads

        /// <summary>
        /// Up is YIndex - 1, matching Move's direction handling.
        /// </summary>
        public void DigUp()
        {
            DigCell(XIndex, YIndex - 1);
        }

        public void DigDown()
        {
            DigCell(XIndex, YIndex + 1);
        }

        public void DigLeft()
        {
            DigCell(XIndex - 1, YIndex);
        }

        public void DigRight()
        {
            DigCell(XIndex + 1, YIndex);
        }
        #endregion

        #region Build Overloads

        public void BuildUp()
        {
            BuildCell(XIndex, YIndex - 1);
        }

        public void BuildDown()
        {
            BuildCell(XIndex, YIndex + 1);
        }

        public void BuildLeft()
        {
            BuildCell(XIndex - 1, YIndex);
        }

        public void BuildRight()
        {
            BuildCell(XIndex + 1, YIndex);
        }

        #endregion

        #endregion

        #endregion

        #endregion

        #region Accessor Methods

        /// <summary>
        /// Maps state names to values; any unrecognised name gives Idle.
        /// </summary>
        private static CrawlerState GetCrawlerStateFromString(string state)
        {
            switch (state)
            {
                case "Dead":
                    return CrawlerState.Dead;

                case "Idle":
                    return CrawlerState.Idle;

                case "Moving":
                    return CrawlerState.Moving;

                case "Digging":
                    return CrawlerState.Digging;

                case "Collecting":
                    return CrawlerState.Collecting;

                case "Dropping":
                    return CrawlerState.Dropping;

                case "PickingUp":
                    return CrawlerState.PickingUp;

                default:
                    return CrawlerState.Idle;
            }
        }

        public CrawlerState State
        {
            get { return state; }
        }

        public STQueue<WorldCell> LastVistedCells
        {
            get
            {
                return lastVistedCells;
            }
        }

        /// <summary>
        /// A new value takes effect at the trim after the next completed move.
        /// </summary>
        public int MaxVisitedCells
        {
            get
            {
                return maxVisitedCells;
            }

            set
            {
                maxVisitedCells = value;
            }
        }

        public int CurrentDirection
        {
            get { return currentDirection; }
        }

        public int TargetX
        {
            get { return targetX; }
        }

        public int TargetY
        {
            get { return targetY; }
        }

        #endregion

        public override void Draw(GameTime timeStep)
        {
            
        }

        public override void Draw2D()
        {
            
        }

        /// <summary>
        /// Empty here; AI behaviour comes from overrides.
        /// </summary>
        public virtual void UpdateAI(float timeStep)
        {
            
        }
    }
}
