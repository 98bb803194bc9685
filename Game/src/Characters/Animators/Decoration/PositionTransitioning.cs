/*
 * Runs a world-space position transition for this object between two configured nodes when a start
 * event arrives, and puts the object back at its pre-transition spot when an end event arrives. If
 * the end event comes while the transition is still running, the reset waits for its completion
 * callback. For area skills, the gauge node is moved over the skill area before the from and to
 * nodes are read.
 */
using System;
using Game.Transitions;
using Ixtarex.Engine;

namespace Game.Characters.Animators.Decoration
{
    /// <summary>
    /// Adds a gauge node to the absolute node settings. That node is moved only when the controller
    /// reports an area of effect.
    /// </summary>
    public class TransitioningSettings : AbsoluteNodePositionSettings
    {
        public GameObject GaugeNode { get; set; } = null;
    }

    [Component("Animations/CharacterAnimationControllerDecorators/PositionTransitioning", false)]
    public class PositionTransitioning : Decorator
    {
        public string StartEventName { get; set; } = string.Empty;
        public string EndEventName { get; set; } = string.Empty;
        public TransitioningSettings TransitioningSettings { get; set; } = new TransitioningSettings();

        /// <summary>
        /// Holds the last transition built. It stays null until the first start event, which is why
        /// the end and stop paths check it.
        /// </summary>
        Transitioning transitioning = null;
        Vector3 originalWorldPosition = Vector3.Zero;

        public override void Animator_EventHandlers(object sender, AnimatorEventArgs eventArgs)
        {
            base.Animator_EventHandlers(sender, eventArgs);
            HandleAnimatorEvent(eventArgs.Name);
        }

        /// <summary>
        /// Unhooks the completion handler, so a transition that finishes after this decorator stops
        /// does not reset the position.
        /// </summary>
        public override void OnStop()
        {
            if (transitioning != null)
            {
                StopListenTransitioningComplete();
            }
        }

        void HandleAnimatorEvent(string eventName)
        {
            if (eventName == StartEventName)
            {
                StartPositionTransitioning();
            }
            else if (eventName == EndEventName)
            {
                StopPositionTransitioning();
            }
        }

        void StartPositionTransitioning()
        {
            // Saved before the transition starts, so the end event restores the spot from before
            // this run.
            originalWorldPosition = this.GameObject.WorldPosition;

            (Vector3 fromPosition, Vector3 toPosition) = CalculateTransitioningNodes();
            transitioning = Transitioning.Builder.Position(GameObject, ReferenceMode.World)
                                    .From(fromPosition)
                                    .To(toPosition)
                                    .Duration(TransitioningSettings.Duration)
                                    .Ease(TransitioningSettings.EaseBaseFunction, TransitioningSettings.EaseDirection)
                                    .Build();
        }

        (Vector3, Vector3) CalculateTransitioningNodes()
        {
            if (CharacterAnimationController.HasAreaOfEffect())
            {
                Vector3 worldPosition = CharacterAnimationController.GetSkillAreaWorldPosition();
                // The gauge keeps its own Z and takes X and Y from the skill area. For example, an
                // area at (3, 5, 0) with a gauge Z of 2 gives (3, 5, 2).
                float localZ = TransitioningSettings.GaugeNode.WorldPosition.Z;
                TransitioningSettings.GaugeNode.WorldPosition = worldPosition.WithZ(localZ);
            }

            Vector3 fromPosition = TransitioningSettings.FromNode.WorldPosition;
            Vector3 toPosition = TransitioningSettings.ToNode.WorldPosition;
            return (fromPosition, toPosition);
        }

        void StopPositionTransitioning()
        {
            // With no transition yet, or one already finished, the reset happens at once.
            // Otherwise it is deferred until OnCompleted fires.
            bool isTransitioningComplete = transitioning == null || transitioning.CompletionTask.IsCompleted;
            if (isTransitioningComplete)
            {
                ResetWorldPositionToOriginal();
                return;
            }

            StartListenTransitioningCompleted();
        }

        void OnTransitioningCompleted(object sender, EventArgs e)
        {
            StopListenTransitioningComplete();
            ResetWorldPositionToOriginal();
        }

        void StartListenTransitioningCompleted() => transitioning.OnCompleted += OnTransitioningCompleted;

        void StopListenTransitioningComplete() => transitioning.OnCompleted -= OnTransitioningCompleted;

        void ResetWorldPositionToOriginal() => GameObject.WorldPosition = originalWorldPosition;
    }
}
