/*
 * Defines actions that run against the GameWorld. The base action finishes as soon as it is
 * performed. ChangeGridAction sets every cell in an inclusive rectangle of a WorldGrid to one
 * state. SetPieceAction starts a named set piece and stays active until the world stops reporting
 * it. Active marks completion: DoAction either clears it at once or sets it, and Update is where
 * it is cleared later.
 */
using Microsoft.Xna.Framework.Audio;

namespace Crawlers.Actions
{
    internal class GameAction
    {
        protected GameWorld world;

        //INTERFACE-------------------------------------------------------------------
        public bool Active { get; protected set; }

        //-----------------------------------------------------------------------------
        public GameAction(GameWorld world)
        {
            this.world = world;
        }

        //-----------------------------------------------------------------------------
        public virtual void DoAction() 
        {
            // The base action completes instantly, so Active is already false when DoAction
            // returns.
            Active = false;
        }

        //-----------------------------------------------------------------------------
        public virtual void Update(float timeStep)
        {
        }
    }

    internal class ChangeGridAction : GameAction
    {
        private WorldGrid grid;
        private int startX, startY;
        private int endX, endY;
        private WorldCell.CellState state;

        //-----------------------------------------------------------------------------
        public ChangeGridAction(GameWorld world, WorldGrid grid, int startX, int startY, int endX, int endY, WorldCell.CellState state)
            : base(world)
        {
            this.grid = grid;
            this.startX = startX;
            this.startY = startY;
            this.endX = endX;
            this.endY = endY;
            this.state = state;
        }

        //-----------------------------------------------------------------------------
        public override void DoAction()
        {
            // Both bounds are inclusive. For example, startX 2, endX 4 and startY = endY = 1 set
            // three cells: (2,1), (3,1) and (4,1). If a start is greater than its end, no cell
            // changes.
            for (int y = startY; y <= endY; ++y)
            {
                for (int x = startX; x <= endX; ++x)
                {
                    grid.SetCellState(x, y, state);
                }
            }

            Active = false;
        }
    }

    internal class SetPieceAction : GameAction
    {
        protected string setPiece;

        //-----------------------------------------------------------------------------
        public SetPieceAction(GameWorld world, string setPiece)
            : base(world)
        {
            this.setPiece = setPiece;
        }

        //-----------------------------------------------------------------------------
        public override void Update(float timeStep)
        {
            // Completion is polled. The action stays active while the world reports the set piece
            // running, and clears Active on the first Update after it stops.
            if (!world.IsSetPieceActive(setPiece))
            {
                Active = false;
            }
        }

        //-----------------------------------------------------------------------------
        public override void DoAction()
        {
            world.StartSetPiece(setPiece);
            // Active is set after StartSetPiece, so the action remains pending until Update sees
            // the piece has ended.
            Active = true;
        }
    }
}
