/*
 * A circle collision shape with a radius that defaults to 16: it draws a texture stretched over
 * its bounding square, returns the support point along a direction scaled by the radius, and
 * reports a box built from twice the radius.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TorlaVex.Collision.Collision2D
{
    public class Circle2D : IShape2D
    {
        public Circle2D()
        {
            Radius = 16.0f;
            // MaxPointCount is the radius truncated to an int, so a radius of 16.5 gives 16;
            // setting Radius later does not change it.
            MaxPointCount = (int)Radius;
        }

        public Circle2D(float radius)
        {
            Radius = radius;
            MaxPointCount = (int)Radius;
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 position, Texture2D circleTexture)
        {
            // The destination rectangle is centred on position: radius 16 at (100, 50) gives
            // top-left (84, 34) and size 32 by 32, with every coordinate truncated to an int.
            spriteBatch.Draw(
                circleTexture,
                new Rectangle(
                    (int)(position.X - Radius), (int)(position.Y - Radius),
                    (int)(Radius * 2.0f), (int)(Radius * 2.0f)
                ),
                Color.White
            );
        }

        public Vector2 GetFurthestPoint(ref Vector2 dir)
        {
            // The circle is centred at the origin in its own frame, so for a unit-length dir this
            // is the boundary point in that direction.
            return dir * Radius;
        }

        public float Radius
        {
            get;
            set;
        }

        public bool Intersects(Ray2D ray)
        {
            return false;
        }

        public AABB2D GetAABB()
        {
            return new AABB2D(new Vector2(Radius * 2.0f));
        }

        public int MaxPointCount
        {
            get;
            set;
        }
    }
}
