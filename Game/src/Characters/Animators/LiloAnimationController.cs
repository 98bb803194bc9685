/*
 * Drives a character's dance skill across a tile cluster. Activating the skill highlights the
 * tiles, records the character's start position and queues a jump to the cluster's left edge,
 * using the cluster's average Y. Animator events then move the character: "move" jumps to the next
 * queued point, or back to the start once the queue is empty. On the first custom skill action,
 * the animator is sped up and the character eases towards the right edge along DisplacementCurve.
 */
using Game.Scripts;
using Game.Scripts.Events;
using Game.Scripts.TapLogic;
using Game.Utils;
using Ixtarex.Engine;
using System.Collections.Generic;
using System.Linq;

namespace Game.Characters.Animators
{
    [Component( "Animations/CharacterAnimationController/Lilo", false )]
    public class LiloAnimationController : CharacterAnimationController
    {
        public Curve DisplacementCurve { get; set; }
        public int DanceSteps { get; set; } = 10;
        private Queue<Vector3> targets = new Queue<Vector3>();
        private Vector3 originalPosition;
        private Vector3 danceTowardsWorldPosition;
        public float DanceSpeed { get; set; } = 5f;

        /// <summary>
        /// Normalises elapsed time t over duration d and reads the curve at that fraction. For
        /// example, t = 0.25 and d = 0.5 evaluates the curve at 0.5.
        /// </summary>
        private double DisplacementEasing( double t, double b, double c, double d )
        {
            return DisplacementCurve.Evaluate((float)(t / d));
        }

        protected override void OnSkillClusterActivated(Cluster cluster)
        {
            HighlightTiles( cluster );
            SetTargets( cluster );
            SkillUseLoop = DanceSteps;
        }

        private void Dance()
        {
            Animator.GlobalTimeScale = DanceSpeed;
            GameObject.AddComponent<Coroutine>(GameObject.MoveTowards(danceTowardsWorldPosition, CharacterSkill.TileActionDuration, default( Time ), DisplacementEasing));
        }

        private void MoveTo()
        {
            // Keeps the character's current Z, so only X and Y jump to the queued point.
            if (targets.Any())
                GameObject.WorldPosition = targets.Dequeue().WithZ(GameObject.WorldPosition.Z);
            else
                GameObject.WorldPosition = originalPosition;
        }

        private void SetTargets( Cluster cluster )
        {
            // Must be stored before any "move" event, because an empty queue makes MoveTo return
            // here.
            originalPosition = GameObject.WorldPosition;
            float minX = cluster.Min( elem => elem.Tile.GameObject.WorldPosition.X );
            float maxX = cluster.Max( elem => elem.Tile.GameObject.WorldPosition.X );
            float averageY = cluster.Average( elem => elem.Tile.GameObject.WorldPosition.Y );
            targets.Enqueue( new Vector3( minX, averageY, GameObject.WorldPosition.Z ) );
            danceTowardsWorldPosition = new Vector3( maxX, averageY, GameObject.WorldPosition.Z );
        }

        protected override void Animator_EventHandlers( object sender, AnimatorEventArgs e )
        {
            base.Animator_EventHandlers( sender, e );

            switch (e.Name)
            {
                case "move":
                    MoveTo();
                    break;

                case EventSkillCustomAction:
                    // SkillUseLoop starts at DanceSteps and drops by one per action, so only the
                    // first action dances. With DanceSteps = 10, the first action sees 10 and
                    // dances, and later actions see 9, 8 and so on.
                    if ( !( SkillUseLoop < DanceSteps ) )
                        Dance();
                    SkillUseLoop -= 1;
                    break;
            }
        }
    }
}
