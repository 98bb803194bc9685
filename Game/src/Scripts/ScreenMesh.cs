/*
 * Draws a quad that spans the full screen width between two vertical screen ratios, projected onto
 * a plane with a Back normal through the object's world Z. A change to the camera, material,
 * bounds or edge transparency only marks the geometry dirty. OnBeforeRender then rebuilds it once
 * for each dirty state. No part is drawn until both a camera and a material are set.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using System.ComponentModel;

namespace Game.Scripts
{
	/// <summary>
	/// Mesh component for rendering things to the whole screen.
	/// </summary>
	[Component("Game/Scripts/Screen space mesh")]
	public class ScreenMesh : MeshComponent, IFastAccess
	{
		private const string kReferencesCategory = "References";
		private const string kConfigCategory = "Config";

		// config
		private float top = 0.0f;
		/// <summary>
		/// Top and Bottom are screen ratios passed to the camera and also used as texture V
		/// coordinates, so the default 0 to 1 covers the whole screen height and maps the whole
		/// texture.
		/// </summary>
		private float bottom = 1.0f;

		[Category(kReferencesCategory)]
		public CameraComponent Camera
		{
			get => camera;
			set
			{
				if (NotifySet(ref camera, value))
				{
					SetGeometryDirty();
				}
			}
		}
		private CameraComponent camera;

		[Category(kReferencesCategory)]
		public MaterialComponent Material
		{
			get => material;
			set
			{
				if (NotifySet(ref material, value))
				{
					SetGeometryDirty();
				}
			}
		}
		private MaterialComponent material;

		[Category(kConfigCategory)]
		public float Top
		{
			get => top;
			set
			{
				if (NotifySet(ref top, value))
				{
					SetGeometryDirty();
				}
			}
		}

		[Category(kConfigCategory)]
		public float Bottom
		{
			get => bottom;
			set
			{
				if (NotifySet(ref bottom, value))
				{
					SetGeometryDirty();
				}
			}
		}

		[Category(kConfigCategory)]
		public bool TransparentTop
		{
			get => transparentTop;
			set
			{
				if (NotifySet(ref transparentTop, value))
				{
					SetGeometryDirty();
				}
			}
		}
		private bool transparentTop = false;

		[Category(kConfigCategory)]
		public bool TransparentBottom
		{
			get => transparentBottom;
			set
			{
				if (NotifySet(ref transparentBottom, value))
				{
					SetGeometryDirty();
				}
			}
		}
		private bool transparentBottom = false;

		public override void OnBeforeRender(RenderInfo renderInfo)
		{
			base.OnBeforeRender(renderInfo);
			UpdateGeometry();
		}

		private void SetGeometryDirty()
		{
			dirtyGeometry = true;
		}

		private void UpdateGeometry()
		{
			if (dirtyGeometry)
			{
				ClearParts();

				// Parts are cleared before this check, so removing the camera or the material
				// leaves the mesh empty.
				if (!(Material is null) && !(Camera is null))
					CreatePart(Top, Bottom, Material.Material);

				dirtyGeometry = false;
			}
		}

		private void CreatePart(float top, float bottom, Material material)
		{
			var part = AddPart<Vertex>(PrimitiveType.TriangleList, 4, 6, material);
			// Vertex alpha is 0 on a transparent edge and 255 otherwise, so with only one edge
			// transparent the vertex colours fade across the quad.
			var vertices = new[]
			{
				new Vertex
				{
					Position = ScreenToLocal(new Vector2(0.0f, bottom)),
					Texture = new Vector2(0.0f, bottom),
					Color = new Color32(255, 255, 255, (byte)((TransparentBottom)? 0 : 255))
				},
				new Vertex
				{
					Position = ScreenToLocal(new Vector2(1.0f, bottom)),
					Texture = new Vector2(1.0f, bottom),
					Color = new Color32(255, 255, 255, (byte)((TransparentBottom)? 0 : 255))
				},
				new Vertex
				{
					Position = ScreenToLocal(new Vector2(1.0f, top)),
					Texture = new Vector2(1.0f, top),
					Color = new Color32(255, 255, 255, (byte)((TransparentTop)? 0 : 255))
				},
				new Vertex
				{
					Position = ScreenToLocal(new Vector2(0.0f, top)),
					Texture = new Vector2(0.0f, top),
					Color = new Color32(255, 255, 255, (byte)((TransparentTop)? 0 : 255))
				}
			};
			part.SetVertices(vertices);

			// The two triangles share the diagonal from bottom-left to top-right: bottom-left,
			// bottom-right, top-right, and then bottom-left, top-right, top-left.
			var indices = new ushort[] { 0, 1, 2, 0, 2, 3 };
			part.SetIndices(indices);

			part.PrimitiveCount = 2;

			// If you change the coordinates for vertices the bounding box must
			// be updated.
			UpdateBoundingBox();
		}

		private Vector3 ScreenToLocal(Vector2 screenPosition)
		{
			// The plane is built on first use and cached, so it keeps the object's Z from that
			// moment even if the object later moves.
			plane = plane ?? CreatePlane();

			// Here we will test against a middle plane to get the screen
			// coordinates in local space.
			var line = Camera.ScreenRatioToWorld(screenPosition);
			var intersection = plane.Value.IntersectWithLine(line);
			// We reset the Z coordinate for prettiness.
			var localPosition = GameObject.WorldToObject(intersection).WithZ(0);

			return localPosition;
		}

		private Plane CreatePlane()
		{
			var normal = Vector3.Back;
			var position = Vector3.Zero.WithZ(GameObject.WorldPosition.Z);
			return Plane.FromPointNormal(position, normal);
		}

		private Plane? plane;
		private bool dirtyGeometry = true;

		public struct Vertex
		{
			[VertexPosition]
			public Vector3 Position;

			[VertexTexture]
			public Vector2 Texture;

			[VertexColor]
			public Color32 Color;
		}
	}
}
