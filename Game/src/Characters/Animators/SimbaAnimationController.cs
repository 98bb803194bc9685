/*
 * Moves the character across a skill cluster in hops and shakes the camera. On activation it
 * highlights the tiles and queues one target per distinct collection delay, at the group's center
 * raised by YOffset. Each custom action 1 event teleports beside the next target, or back to the
 * starting position once the queue is empty. SkillUseLoop mirrors the number of targets left.
 * Custom action 2 schedules the fullscreen shake to start and stop. The shake component is fetched
 * in OnStart.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Game.Scripts;
using Game.Components;

namespace Game.Characters.Animators
{
    [Component(@"Animations/CharacterAnimationController/Simba", Target = ComponentTarget.GameObject, AllowMultiple = false)]
    public class SimbaAnimationController : CharacterAnimationController
    {
        public float DistanceFromTarget { get; set; } = 20f;
        public float YOffset { get; set; }
        public string ShakeClipName { get; set; }
        public float ShakeTimeScale { get; set; }
        public float ShakeTimeOffset { get; set; }
        public float ShakeTime { get; set; }

        public override void OnStart()
        {
            base.OnStart();
            cameraShake = this.World.GetGlobalComponent<FullscreenCameraShake>();
        }

        protected override void OnSkillClusterActivated(Cluster cluster) 
        {
            HighlightTiles(cluster);

            SetTargets(cluster);
        }

        private void MoveTo()
        {
            if (targets.Any())
            {
                Vector3 target = TargetDestinationAbsolute = targets.Dequeue().WithZ(this.GameObject.WorldPosition.Z);
                Vector3 teleportTargetPosition = target;
                
                // Stands beside the target on the side nearer the center: X of -50 becomes -30, X
                // of 50 becomes 30 with the default distance of 20.
                teleportTargetPosition.X += teleportTargetPosition.X <= 0 ? DistanceFromTarget : -DistanceFromTarget;

                // The character is parked far along X for a frame; the coroutine places it at the
                // real spot on the next frame.
                this.GameObject.WorldPosition = this.GameObject.WorldPosition.WithX(10000f);
                coroutine = this.GameObject.AddComponent<Coroutine>(SetPositionNextFrame(teleportTargetPosition));
            }
            else
            {
                this.GameObject.WorldPosition = originalPosition;
            }
            // Set after the dequeue, so it counts the hops still to come; it is 0 when returning
            // home.
            SkillUseLoop = targets.Count;
        }

        private IEnumerator SetPositionNextFrame(Vector3 target)
        {
            yield return null;
            this.GameObject.WorldPosition = target;
        }

        private void SetTargets(Cluster cluster)
        {
            // Saved so the last MoveTo with an empty queue can return here.
            originalPosition = this.GameObject.WorldPosition;

            // Tiles collected at the same moment share one target, giving one hop per distinct
            // delay.
            IEnumerable<IGrouping<Time, IClusterElement>> elementsGroupedByTime = cluster.GroupBy(e => e.CollectionDelay);
            foreach (var itemsWithCommonDelay in elementsGroupedByTime)
            {
                Vector3 center = itemsWithCommonDelay.Average(e => e.Tile.GameObject.WorldPosition);
                targets.Enqueue(center.WithY(center.Y + YOffset));
            }
            SkillUseLoop = targets.Count;
        }

        protected override void Animator_EventHandlers(object sender, AnimatorEventArgs e)
        {
            base.Animator_EventHandlers(sender, e);
            switch (e.Name)
            {
                case EventSkillCustomAction_1:
                    MoveTo();
                    break;
                case EventSkillCustomAction_2:
                    // Offsets are in seconds and converted to milliseconds: offset 0.5 and time
                    // 1.2 start the shake at 500 ms and stop it at 1700 ms.
                    DelayedAction.AddComponent(this.GameObject, Time.FromMilliseconds(ShakeTimeOffset * 1000f), StartShake);
                    DelayedAction.AddComponent(this.GameObject, Time.FromMilliseconds((ShakeTimeOffset + ShakeTime) * 1000f), cameraShake.StopShake);
                    break;
                default:
                    break;
            }
        }

        private Queue<Vector3> targets = new Queue<Vector3>();
        private Vector3 originalPosition;
        private Coroutine coroutine;
        private FullscreenCameraShake cameraShake;

        private void StartShake()
        {
            cameraShake.StartShake(ShakeClipName, ShakeTimeScale);
        }
    }
}
