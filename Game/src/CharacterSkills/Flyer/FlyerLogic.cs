/*
 * Base class for flyer visuals. Init stores the fly time, the parameters and the world-to-VFX
 * projection, hooks Reset to the flyer's OnComplete and then calls OnInit. Reset unhooks itself
 * before calling OnReset.
 */
using System;
using Game.Scripts.Events;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.CharacterSkills.Flyer
{
	public abstract class FlyerLogic : Component, IFastAccess
	{
		protected Time totalFlyTime;
		protected EventManager.FlyerParameters flyerParams;
		protected Func<Vector3, Vector2> worldToVFXLocal;

		public void Init(Time totalFlyTime, EventManager.FlyerParameters flyerParams, Func<Vector3, Vector2> worldToVFXLocal)
		{
			this.flyerParams = flyerParams;
			this.totalFlyTime = totalFlyTime;
			this.worldToVFXLocal = worldToVFXLocal;
			flyerParams.OnComplete += Reset;
			OnInit();
		}

		private void Reset()
		{
			flyerParams.OnComplete -= Reset;
			OnReset();
		}

		protected virtual void OnInit()
		{
		}

		protected virtual void OnReset()
		{
		}
	}
}
