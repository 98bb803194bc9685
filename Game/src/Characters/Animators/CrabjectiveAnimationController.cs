/*
 * Removes a crabjective tile once a rope reaches it. Every Collider2D on the object reports
 * collisions. The first collision with a Catenary2D of at most one slice cuts that rope at the
 * first contact point. After DestroyAfterCutTime, the tile is then discarded from the level
 * silently. isDestroying blocks repeat cuts, and OnStop sets it and unhooks the colliders.
 */
using Game.Components;
using Game.Scripts;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Game.Characters.Animators
{
    [Component("Animations/CharacterAnimationController/Crabjective")]
    public class CrabjectiveAnimationController : CharacterAnimationController, IFastAccess
    {
        private bool isDestroying;
        public Time DestroyAfterCutTime { get; set; } = Time.FromSeconds(3.0f);

        public override void OnStart()
        {
            base.OnStart();

            foreach (var collider2D in GetComponents<Collider2D>())
            {
                collider2D.OnCollisionEnter2D += Crabjective_OnCollisionEnter2D;
            }

            isDestroying = false;
        }

        public override void OnStop()
        {
            // Set so that any late collision starts no new cut or destroy.
            isDestroying = true;

            foreach (var collider2D in GetComponents<Collider2D>())
            {
                collider2D.OnCollisionEnter2D -= Crabjective_OnCollisionEnter2D;
            }

            base.OnStop();
        }

        private void Crabjective_OnCollisionEnter2D(CollisionData2D obj)
        {
            if (obj.incomingCollider is Catenary2D catenary)
            {
                if (!isDestroying && catenary.GetSliceCount() <= 1)
                {
                    isDestroying = true;
                    var cutter = GetComponent<CatenaryCutter>();
                    cutter?.CutTheRope(catenary, obj.points.First()).FireAndForgetTask();
                    DelayedDestroy().FireAndForgetTask();
                }
            }
        }

        private async Task DelayedDestroy()
        {
            isDestroying = true;
            try
            {
                // The component's cancellation token ends the wait early, and the cancellation
                // exception is caught, so a stopped component discards nothing.
                await Task.Delay((int)DestroyAfterCutTime.Milliseconds, CancellationToken);

                CancellationToken.ThrowIfCancellationRequested();

                World.GetGlobalComponent<Level>()?.SilentDiscardTile(GetComponent<Tile>());
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
