/*
 * Shared Vector2 values named after their coordinates, with N marking a negative. They are static
 * fields that are not readonly, so assigning to one changes it for every user.
 */
using Microsoft.Xna.Framework;

namespace Crawlers
{
    class Vector2Contants
    {
        public static Vector2 Vector2_0_0 = new Vector2(0, 0);
        public static Vector2 Vector2_0_20 = new Vector2(0, 20);
        public static Vector2 Vector2_20_40 = new Vector2(20, 40);
        public static Vector2 Vector2_20_100 = new Vector2(20, 100);
        public static Vector2 Vector2_20_130 = new Vector2(20, 130);
        public static Vector2 Vector2_20_150 = new Vector2(20, 150);
        public static Vector2 Vector2_0_N40 = new Vector2(0, -40);
    }
}
