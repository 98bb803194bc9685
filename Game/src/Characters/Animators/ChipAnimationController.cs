/*
 * Moves the character out to each skill target in turn and then back again. Each activated cluster
 * is highlighted and queued, and SkillUseLoop is kept equal to the queue length. Every
 * EventSkillCustomAction_1 animator event takes one step. With targets queued, it dequeues the
 * next one, plays that side's bubble effect and slides there. With the queue empty, it slides back
 * to the position recorded before the run began. isAway tells activation whether that recorded
 * position is still in use.
 */
using Game.Characters.Animators.Decoration;
using Game.Characters.Utils;
using Game.Scripts.CharacterSkills;
using Game.Scripts.TapLogic;
using Game.Transitions;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using System;

namespace Game.Characters.Animators
{
    [Component("Animations/CharacterAnimationController/Chip")]
    public class ChipAnimationController : DecorableCharacterAnimationController, IFastAccess
    {
        public Vector3 LeftSkillParticlePositionOffset { get; set; } = Vector3.Zero;
        public Vector3 RightSkillParticlePositionOffset { get; set; } = Vector3.Zero;

        public string LeftSkillParticleTemplateName { get; set; } = string.Empty;
        public string RightSkillParticleTemplateName { get; set; } = string.Empty;

        public Vector3 PositionOffset { get; set; } = Vector3.Zero;

        public Time MoveToTargetDuration { get; set; } = Time.FromSeconds(1f);
        public Time MoveToBarDuration { get; set; } = Time.FromSeconds(0.3f);

        public EaseHelper.BaseFunction EaseType { get; set; } = EaseHelper.BaseFunction.Linear;
        public EaseHelper.Direction Direction { get; set; } = EaseHelper.Direction.InOut;

        private Vector3 originalPosition = Vector3.Zero;
        private bool isAway;
        /// <summary>
        /// Pending targets in arrival order; each Dequeue hands Action the next destination.
        /// </summary>
        private readonly PositionQueue positions = new PositionQueue();

        protected override void OnSkillClusterActivated_Base(Cluster cluster)
        {
            // Captured only while the character is not away at a target, so the return point is
            // where it stood before the first cluster of a run arrived.
            if (!isAway)
            {
                originalPosition = GameObject.WorldPosition;
            }
            HighlightTiles(cluster);

            positions.Enqueue(cluster);
            // Refreshed after every enqueue and dequeue so the loop count matches the targets
            // still waiting.
            UpdateSkillUseLoop();
        }

        protected override void Animator_EventHandlers_Base(object sender, AnimatorEventArgs e)
        {
            base.Animator_EventHandlers_Base(sender, e);

            // Only this event drives Action, so a run advances by one target per event.
            if (e.Name == EventSkillCustomAction_1) { Action(); }
        }

        private void Action()
        {
            if (positions.IsEmpty)
            {
                // Cleared before the return move so the next activated cluster records a fresh
                // return point.
                isAway = false;
                MoveTo(originalPosition, MoveToBarDuration);
            }
            else
            {
                TargetDestinationAbsolute = positions.Dequeue();
                UpdateSkillUseLoop();

                // The move target keeps the character's own depth and is shifted sideways, while
                // the unshifted TargetDestinationAbsolute still decides which side's effect is
                // used.
                Vector3 offsetPosition = OffsetMovePosition(TargetDestinationAbsolute);

                StartBubbleVFX(offsetPosition);
                isAway = true;
                MoveTo(offsetPosition, MoveToTargetDuration);
            }
        }

        private Vector3 OffsetMovePosition(Vector3 position)
        {
            position = position.WithZ(GameObject.WorldPosition.Z);
            // Targets at X 0 or less count as the left side, the same test IsLeft uses, so the
            // movement offset and the particle choice always agree.
            if (position.X <= 0f)
            {
                position += PositionOffset.WithRight(PositionOffset.X);
            }
            else
            {
                position += PositionOffset.WithLeft(PositionOffset.X);
            }
            return position;
        }

        private void UpdateSkillUseLoop() => SkillUseLoop = positions.Count;

        private void MoveTo(Vector3 position, Time duration)
        {
            _ = Transitioning.Builder.Position(GameObject, ReferenceMode.World).To(position).Duration(duration).Ease(EaseType, Direction).Build();
        }

        private void StartBubbleVFX(Vector3 position)
        {
            string skillParticleTemplateName = GetSkillParticleTemplateName();
            // The particle offset is added on top of the already shifted move position, so both
            // offsets combine; for a target at X -2, the left template and
            // LeftSkillParticlePositionOffset are used.
            Vector3 impactFxPosition = OffsetImpactFXPosition(position);

            // Set before StartImpactFX so the chosen template is in place when the effect starts.
            CharacterSkill.SkillParticleTemplateName = skillParticleTemplateName;
            StartImpactFX(impactFxPosition, OnFlyerEnd);
        }

        private string GetSkillParticleTemplateName() => IsLeft() ? LeftSkillParticleTemplateName : RightSkillParticleTemplateName;

        private Vector3 OffsetImpactFXPosition(Vector3 position) => (IsLeft() ? LeftSkillParticlePositionOffset : RightSkillParticlePositionOffset) + position;

        private bool IsLeft() => TargetDestinationAbsolute.X <= 0f;
    }
}
