// Stand-in for small Ixtarex engine component bases: tags, cinematics, settings, physics, animation culling (native engine library absent).
using System;
using System.Collections.Generic;

namespace Ixtarex.Engine
{
	public class TagComponent : Component
	{
		public bool Ignore { get; set; }
	}

	public class CinematicComponent : Component
	{
		public Cinematic Cinematic { get; set; }

		public string CurrentClip { get; private set; }

		public void Play(string clipName = null) => CurrentClip = clipName;
	}

	public class SubCinematicComponent : Component
	{
		public float Time { get; private set; }

		public void Play(float time) => Time = time;
	}

	public abstract class AbstractSettingsComponent : Component
	{
	}

	public abstract class BasePhysics : Component
	{
		public CollisionMatrix CollisionMatrix { get; } = new CollisionMatrix();

		public abstract void UpdatePhysics(float dt);

		public IEnumerable<string> Layers => Enum.GetNames(typeof(CollisionLayer));

		public CollisionLayer NameToCollisionLayer(string name) => Enum.TryParse(name, out CollisionLayer layer) ? layer : CollisionLayer.Default;

		public IEnumerable<ICollider> CollideWithCollider(ICollider collider) => ((ICollisionHandler)this).CollideWithCollider(collider);
	}

	public class CollisionMatrix
	{
		public const int LayerCount = 32;

		public int[] Data { get; } = CreateDefault();

		public event Action Changed;

		private static int[] CreateDefault()
		{
			var data = new int[LayerCount];
			for (int i = 0; i < LayerCount; i++)
				data[i] = i == (int)CollisionLayer.None ? 0 : ~(1 << (int)CollisionLayer.None);
			return data;
		}

		public bool this[int layerA, int layerB]
		{
			get => (Data[layerA] & (1 << layerB)) != 0;
			set
			{
				if (this[layerA, layerB] == value)
					return;
				if (value)
				{
					Data[layerA] |= 1 << layerB;
					Data[layerB] |= 1 << layerA;
				}
				else
				{
					Data[layerA] &= ~(1 << layerB);
					Data[layerB] &= ~(1 << layerA);
				}
				Changed?.Invoke();
			}
		}
	}

	public class AnimationCullerComponent : Component
	{
		public static bool AnimationCullerEnabled { get; set; }
		public static bool AnimationCullerLowEndDevice { get; set; }
	}
}
