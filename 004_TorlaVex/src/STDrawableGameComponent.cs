/*
 * Drawable component that keeps its game as an STGame, so subclasses can use it without casting.
 */
using Microsoft.Xna.Framework;

namespace TorlaVex
{
	public class STDrawableGameComponent : DrawableGameComponent
	{
		private STGame stGame;

		public STDrawableGameComponent(STGame game) : base(game)
		{
			stGame = game;
		}

		public STGame STGame
		{
			get
			{
				return stGame;
			}
		}
	}
}
