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
		public bool Loop { get; set; }
		public bool IsPlaying { get; private set; }
		public float Time { get; set; }

		public event EventHandler CinematicStop;

		public void Play(string clipName = null)
		{
			CurrentClip = clipName;
			Time = FindClip()?.TimeBegin ?? Cinematic?.TimeBegin ?? 0f;
			IsPlaying = true;
		}

		public void Stop(bool raiseEvent = true)
		{
			if (!IsPlaying)
				return;
			IsPlaying = false;
			if (raiseEvent)
				CinematicStop?.Invoke(this, EventArgs.Empty);
		}

		public override void OnUpdate()
		{
			if (!IsPlaying || World == null)
				return;
			var clip = FindClip();
			float begin = clip?.TimeBegin ?? Cinematic?.TimeBegin ?? 0f, end = clip?.TimeEnd ?? Cinematic?.TimeEnd ?? 0f;
			Time += World.DeltaTime.Seconds;
			if (Time < end)
				return;
			if (Loop && end > begin)
				Time = begin + (Time - begin) % (end - begin);
			else
			{
				Time = end;
				Stop();
			}
		}

		private Clip FindClip() => CurrentClip == null ? null : Cinematic?.Clips.Find(c => c.Name == CurrentClip);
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
