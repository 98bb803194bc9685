/*
 * Once Init is called, a start delay and a target position are stored, and OnUpdate accumulates
 * elapsed time in timer. When timer reaches startTime, it creates the projectile effect at this
 * object's position and lets ProjectileVfxModifier aim and stretch it. ProjectileVfxModifier also
 * listens for the projectile's clipEnd, which spawns the hit effect at the target. Separately, the
 * hit effect is spawned at startTime plus ShowTargetGlowAt. The object destroys itself once both
 * the projectile and the timed hit effect have been spawned.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

using Game.Scripts.Events;

namespace Game.Scripts.Powerups.VFX
{
    [B]
    public class LightningVFX : Component
    {
		public Time ShowTargetGlowAt { get; set; } = Time.FromSeconds(0.34f);
		private EmbeddedAnimatorComponent projectileAnimator;
		private Time startTime = Time.Zero;
		private Time timer = Time.Zero;
		private Vector3 targetTileWorldPosition;
		public string ProjectileVfxTemplate { get; set; }
		public string HitVfxTemplate { get; set; }
		private bool projectileSpawned = false;
		private bool glowSpawned = false;
		private bool inited = false;
		public void Init(Vector3 targetWorldPosition, Time startTime)
		{
			this.startTime = startTime;
			this.targetTileWorldPosition = targetWorldPosition;
			inited = true;
		}
		
		private void ProjectileVfxModifier(GameObject obj)
		{
			projectileAnimator = obj.GetComponent<EmbeddedAnimatorComponent>();
			GameObject targetBone = obj.GetChildByName("target");
			var direction = (targetTileWorldPosition - obj.WorldPosition);
			// Stretches X so the "target" bone reaches the tile; for example, a tile 6 units away
			// with the bone 2 units out gives an X scale of 3.
			obj.LocalScale = obj.LocalScale.WithX(direction.Length/ targetBone.LocalPosition.Length * 1f);
			// Turns the projectile's +X axis toward the target.
			obj.LocalRotation = Quaternion.FromToRotation(Vector3.Right, direction.GetNormalized());
			projectileAnimator.EventHandlers += ProjectileAnimator_EventHandlers;
		}

		private void ProjectileAnimator_EventHandlers(object sender, AnimatorEventArgs e)
		{
			if (e.Name == "clipEnd")
			{
				SpawnTargetGlow();
				// Unsubscribing keeps this to one hit effect per projectile clip end.
				projectileAnimator.EventHandlers -= ProjectileAnimator_EventHandlers;
			}
        }

		private void SpawnTargetGlow()
		{
			World.GetGlobalComponent<EventManager>().CreateVFX?.Invoke(this.HitVfxTemplate, this.targetTileWorldPosition, null);
        }

		public override void OnUpdate()
		{
			if(inited)
			{
				// With a startTime of 0.5 s, the projectile appears on the first update with timer
				// at or above 0.5 s, and the timed hit effect appears at or above 0.84 s with the
				// default ShowTargetGlowAt.
				if(projectileSpawned == false && timer >= startTime)
				{
					projectileSpawned = true;
					World.GetGlobalComponent<EventManager>().CreateVFX?.Invoke(this.ProjectileVfxTemplate, this.GameObject.WorldPosition, ProjectileVfxModifier);
				}

				if(timer >= startTime + ShowTargetGlowAt && glowSpawned == false)
				{
					glowSpawned = true;
                    World.GetGlobalComponent<EventManager>().CreateVFX?.Invoke(this.HitVfxTemplate, this.targetTileWorldPosition, null);
				}

				if(glowSpawned && projectileSpawned)
				{
					this.GameObject.Destroy();
				}
				// Time is added after the checks, so the first update compares against zero, and a
				// startTime of zero spawns the projectile immediately.
				timer += World.DeltaTime;
			}
		}
	}
}
