/*
 * Sphere tied to a named bone with a radius; content loading may leave Offset out.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TorlaVex.Graphics
{
	public class SkinnedSphere
	{
		public string BoneName;
		public float Radius;
		[Microsoft.Xna.Framework.Content.ContentSerializerAttribute(Optional = true)]
		public float Offset;
	}
}
