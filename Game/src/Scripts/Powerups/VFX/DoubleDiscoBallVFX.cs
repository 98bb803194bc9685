/*
 * Once Init is called, asks the EventManager to create the ProjectileVfxTemplate effect at the
 * target position. In OnUpdate it compares the collection time, held in timer, with elapsed time
 * accumulated in startTime. It destroys its own object when that comparison holds. Before Init,
 * OnUpdate does nothing.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

using Game.Scripts.Events;

namespace Game.Scripts.Powerups.VFX
{
	[B]
	class DoubleDiscoBallVFX : Component
	{
		public string ProjectileVfxTemplate { get; set; }
		private Vector3 targetWorldPosition;
		private Time timer;
		private Time startTime;
		private bool inited;
		public void Init(Vector3 targetWorldPosition, Time collectionTime)
		{
			this.targetWorldPosition = targetWorldPosition;
			this.timer = collectionTime;
			startTime = Time.Zero;
			inited = true;
			SpawnTargetGlow();
		}
		public override void OnUpdate()
		{
			if(inited)
			{
				if(timer >= startTime)
				{
					this.GameObject.Destroy();
				}
				startTime += World.DeltaTime;
			}
		}
		private void SpawnTargetGlow()
		{
			World.GetGlobalComponent<EventManager>().CreateVFX?.Invoke(this.ProjectileVfxTemplate, this.targetWorldPosition, null);
		}
	}
}
