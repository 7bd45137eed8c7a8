using Microsoft.Xna.Framework;
using TorlaVex.Collision;
using TorlaVex.Collision.Collision2D;
using Xunit;

namespace Crawlers.Tests
{
    public class TorlaVexTests
    {
        [Fact]
        public void BoxesCollideWhenTheyOverlapOrTouch()
        {
            AABB2D box = new AABB2D(new Vector2(2, 2));
            Vector2 a = Vector2.Zero, touching = new Vector2(2, 0), apart = new Vector2(2.1f, 0);
            Assert.True(AABB2D.Colliding(box, ref a, box, ref touching));
            Assert.False(AABB2D.Colliding(box, ref a, box, ref apart));
        }

        [Fact]
        public void LinesMeetUnlessParallel()
        {
            Vector2 point;
            Assert.True(Intersections.IntersectLines(0, 0, 2, 2, 0, 2, 2, 0, out point));
            Assert.Equal(new Vector2(1, 1), point);
            Assert.False(Intersections.IntersectLines(0, 0, 1, 0, 0, 1, 1, 1, out point));
        }
    }
}
