/*
 * On skill cluster activation, the controller subscribes to skill events, highlights the cluster
 * and queues each target tile's world position ordered by collection delay. Each custom skill
 * action animator event moves the character to the next queued position, keeping its starting Z.
 * Once the queue is empty, the next such event puts it back at its starting position. SkillUseLoop
 * tracks how many positions are still queued.
 */
using System.Linq;
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Game.BoardEffects;
using Game.Scripts;
using Game.Scripts.Events;

namespace Game.Characters.Animators
{
    /// <summary>
    /// Character animation controller that, on skill use, teleports to all targets one by one, and then returns to its original position.
    /// </summary>
	[Component("Animations/CharacterAnimationController/Dash")]
	public class DashAnimationController : CharacterAnimationController
	{
        private Vector3 originalPosition;
        private Queue<Vector3> targetWorldPositions = new Queue<Vector3>();

        protected override void OnSkillClusterActivated(Scripts.TapLogic.Cluster cluster)
        {
            var _eventManager = World.GetGlobalComponent<EventManager>();
            _eventManager.OnSkillOver += OnSkillOver;
            _eventManager.OnTileAdded += OnTileAdded;

            HighlightTiles(cluster);
            SetTargets(cluster);
        }

        private void OnSkillOver()
        {
            var _eventManager = World.GetGlobalComponent<EventManager>();
            _eventManager.OnTileAdded -= OnTileAdded;
            _eventManager.OnSkillOver -= OnSkillOver;
        }

        private void OnTileAdded(Tile tile)
        {
            BoardEffectManager _boardEffectManager = World.GetGlobalComponent<BoardEffectManager>();
            _boardEffectManager.HighlightSkillTile(tile);
        }

        private void MoveTo()
        {
            if (targetWorldPositions.Any())
            {
                Vector3 targetPos = targetWorldPositions.Dequeue();
                // Both the destination and the actual position take the target's X and Y with the
                // Z captured in SetTargets.
                TargetDestinationAbsolute = GameObject.WorldPosition = targetPos.WithZ(originalPosition.Z);
            }
            else // move back to original position
            {
                GameObject.WorldPosition = originalPosition;
            }
            // With three targets, SetTargets sets 3 and the calls give 2, 1, then 0, and a fourth
            // call finds the queue empty and returns home.
            SkillUseLoop = targetWorldPositions.Count;
        }

        private void SetTargets(Scripts.TapLogic.Cluster cluster)
        {
            // MoveTo returns here at the end and reuses this Z for every hop.
            originalPosition = GameObject.WorldPosition;
            targetWorldPositions.Clear();

            // The tiles are visited in the order they are collected.
            foreach (var element in cluster.OrderBy(e => e.CollectionDelay))
            {
                targetWorldPositions.Enqueue(element.Tile.GameObject.WorldPosition);
            }

            SkillUseLoop = targetWorldPositions.Count;
        }

        protected override void Animator_EventHandlers(object sender, AnimatorEventArgs e)
        {
            base.Animator_EventHandlers(sender, e);
            switch (e.Name)
            {
                case EventSkillCustomAction_1:
                    MoveTo();
                    break;
            }
        }
    }
}
