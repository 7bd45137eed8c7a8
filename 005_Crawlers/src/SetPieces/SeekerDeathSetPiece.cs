/*
 * Runs after a seeker dies: Begin kills the seeker. Once the piece has run for more than 4 time
 * units, Update either removes the seeker for good when no spawn points exist, or retries
 * ReviveSeeker on every update until it succeeds and then stops. Both paths remove the piece from
 * the world under the name Seeker{ID}Death, built in a pooled StringBuilder.
 */
using System.Text;
using TorlaVex;
using TorlaVex.Misc;
using Microsoft.Xna.Framework;

namespace Crawlers.SetPieces
{
    /// <summary>
    /// Used in a game event.  It gets triggered after a seeker dies.  It kills the seeker until it
    /// can be respawned somewhere else.
    /// </summary>
    class SeekerDeathSetPiece : SetPiece
    {
        GameGameStateObject gameState;
        SeekerCrawler seeker;
        StringBuilder str;

        public SeekerDeathSetPiece(GameWorld world, GameGameStateObject gameState, SeekerCrawler seeker)
            : base(world)
        {
            this.gameState = gameState;
            this.seeker = seeker;
            // The builder is taken from a shared pool and handed back in the finalizer.
            this.str = STStringUtil.PopStringBuilder();
        }

        ~SeekerDeathSetPiece()
        {
            STStringUtil.PushStringBuilder(this.str);
        }

        protected override void Begin()
        {
            seeker.KillCrawler();
        }

        protected override void Update()
        {
            if (this.SetPieceTime > 4)
            {
                // This branch does not call Stop, unlike the revive branch.
                if (gameState.SeekerSpawnPointCount == 0)
                {
                    gameState.RemoveEnemyCrawler(seeker);
                    world.RemoveSetPiece(this.str.Format("Seeker{0}Death", seeker.ID).ToString());
                }
                else
                {
                    if (gameState.ReviveSeeker(seeker))
                    {
                        world.RemoveSetPiece(this.str.Format("Seeker{0}Death", seeker.ID).ToString());
                        Stop();
                    }
                }
            }
        }
    }
}
