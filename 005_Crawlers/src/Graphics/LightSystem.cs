/*
 * LightSystem keeps every created point light and, on each Update, rebuilds a list of the lights
 * near the camera. SetLightEffectParameters then writes the ambient colour and up to three of
 * those visible lights into an effect's "lights" array. Update should run before
 * SetLightEffectParameters so the visible list reflects the current camera. Primitive2D uploads a
 * vertex list into a GPU vertex buffer once and then draws a chosen range of it. TestPrimitive2D
 * fills that buffer with two green line segments.
 */
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TorlaVex.Misc;

namespace Crawlers.Graphics
{
	class LightSystem
	{
		public const int MAX_RENDERED_POINT_LIGHTS = 3;
		/// <summary>
		/// Squared distance (700 × 700 = 490000), so it can be compared with squared distances
		/// without a square root.
		/// </summary>
		public const float LIGHT_CULL_DISTANCE = (700.0f * 700.0f);
		GameWorld world;
		List<PointLight> pointLights; //this is all the created lights
		List<PointLight> visiblePointLights = new List<PointLight>(); //these are the 'visible' lights near the camera

		public LightSystem(GameWorld world)
		{
			this.world = world;
			pointLights = new List<PointLight>();
			this.AmbientLightColour = new Vector4(0f, 0f, 0f, 1f);
		}

		public PointLight CreateNewPointLight()
		{
			// The light receives the list's count at creation time, which is its position in the
			// list at that moment.
			PointLight ptLight = new PointLight(this.world, pointLights.Count);
			pointLights.Add(ptLight);
			return ptLight;
		}

		public void RemovePointLight(PointLight light)
		{
			pointLights.Remove(light);
		}

		public void ClearPointLights()
		{
			pointLights.Clear();
		}
		
		public void Update()
		{
			visiblePointLights.Clear();
			// Only X and Z are used in the distance test below, so height differences between
			// camera and light are ignored.
			Vector3 cameraPosFlattened = world.Camera.CameraPosition;

			foreach (PointLight pLight in pointLights)
			{
				Vector4 lightPos = pLight.Position;
				// Vector4 is a struct, so this converts only the local copy and leaves the light's
				// own Position unchanged.
				world.GetCameraRelativePosition(ref lightPos);
                float dist = STMaths.DistanceSquared(cameraPosFlattened.X, cameraPosFlattened.Z, lightPos.X, lightPos.Z);
				// The light's squared range is added to the fixed squared margin; for example,
				// MaxRange 100 gives 10000 + 490000 = 500000, so the light is kept within about
				// 707 units horizontally.
				float cullDistance = pLight.MaxRange * pLight.MaxRange + LIGHT_CULL_DISTANCE;
				// The Contains check keeps a light from being added twice if it appears more than
				// once in pointLights.
				if (dist  < cullDistance && !visiblePointLights.Contains(pLight))
				{
					visiblePointLights.Add(pLight);
				}
			}
		}

		public void Draw2D()
		{
			
		}

		public void SetLightEffectParameters(Effect effect)
		{
			effect.Parameters["ambientLightColour"].SetValue(this.AmbientLightColour);
			EffectParameter lightsParam = effect.Parameters["lights"];
			
			// Every slot is zeroed first, so any slot not filled below holds a zero maxRange
			// rather than a light left over from an earlier call.
			for (int i = 0; i < MAX_RENDERED_POINT_LIGHTS; ++i)
			{
				lightsParam.Elements[i].StructureMembers["maxRange"].SetValue(0);
			}

			int iLight = 0;
			for (int i = 0; i < visiblePointLights.Count; ++i)
			{
				PointLight pLight = visiblePointLights[i];
				// Lights that are off do not use up a slot. Once three slots are filled, the
				// remaining visible lights are skipped, so their order in the visible list
				// (creation order) decides which lights are sent.
				if (pLight.On && iLight < MAX_RENDERED_POINT_LIGHTS)
				{
					pLight.SetLightParameters(lightsParam.Elements[iLight]);
					iLight++;
				}
			}
		}

		public Vector4 AmbientLightColour { get; set; }
	}

	class Primitive2D
	{
		protected TorlaVex.STGame game;
		protected VertexBuffer vertexBuffer;
		protected PrimitiveType primitiveType;

		public Primitive2D(TorlaVex.STGame game)
		{
			this.game = game;
		}

		/// <summary>
		/// The buffer is sized exactly to verts.Count. StartVertex and PrimitiveCount still need to
		/// be set before Draw.
		/// </summary>
		public void Init(List<VertexPositionColorTexture> verts, PrimitiveType primitiveType)
		{
			this.primitiveType = primitiveType;
			vertexBuffer = new VertexBuffer(game.GraphicsDevice, typeof(VertexPositionColorTexture), verts.Count, BufferUsage.None);
			vertexBuffer.SetData<VertexPositionColorTexture>(verts.ToArray());
		}

		public void Draw()
		{
			game.GraphicsDevice.SetVertexBuffer(vertexBuffer);
			game.GraphicsDevice.DrawPrimitives(primitiveType, StartVertex, PrimitiveCount);
		}

		public int StartVertex { get; set; }
		public int PrimitiveCount { get; set; }
	}

	class TestPrimitive2D : Primitive2D
	{

		public TestPrimitive2D(TorlaVex.STGame game)
			:base(game)
		{

		}

		public void Init()
		{
			List<VertexPositionColorTexture> verts = new List<VertexPositionColorTexture>();
            verts.Add(new VertexPositionColorTexture(new Vector3(100.0f, 100.0f, 0.0f), Color.Green, new Vector2(0.0f, 0.0f)));
            verts.Add(new VertexPositionColorTexture(new Vector3(200.0f, 200.0f, 0.0f), Color.Green, new Vector2(0.0f, 0.0f)));
            verts.Add(new VertexPositionColorTexture(new Vector3(300.0f, 100.0f, 0.0f), Color.Green, new Vector2(0.0f, 0.0f)));
			verts.Add(new VertexPositionColorTexture(new Vector3(400.0f, 200.0f, 0.0f), Color.Green, new Vector2(0.0f, 0.0f)));
			// In a LineList each pair of vertices forms one line, so these four vertices make two
			// segments: (100,100)–(200,200) and (300,100)–(400,200).
			Init(verts, PrimitiveType.LineList);
			StartVertex = 0;
			PrimitiveCount = 2;
		}
	}
}
