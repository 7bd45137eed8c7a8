/*
 * GameComponent base that keeps its game typed as STGame, so subclasses can reach game-specific
 * members such as StorageContainerName.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace TorlaVex
{
    public class STGameComponent : GameComponent
    {
        private STGame stGame;

        public STGameComponent(STGame game)
            : base(game)
        {
            this.stGame = game;
        }

        public STGame STGame
        {
            get { return stGame; }
        }
    }
}
