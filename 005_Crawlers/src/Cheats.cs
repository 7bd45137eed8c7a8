/*
 * Holds a single global static flag, NoDeathCost, which starts false.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TorlaVex.Misc;

namespace Crawlers
{
	class Cheats
	{
		public static bool NoDeathCost = false;
	}
}
