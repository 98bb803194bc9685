/*
 * Drives a one-shot skill animation that tints a ball by tile tag, moves the object toward a
 * target, plays flip and spin clips and then destroys the object. SetBallColorByTileTag looks up a
 * texture offset and writes it to the ball material. StartAnimationSkillUse schedules the
 * transition, launch VFX, flip, spin and destruction as separate delayed actions, each with its
 * own delay, so their order comes only from the configured Time values. FlipToWorldPosition must
 * be set before the transitioning delay runs out, because StartTransitioning reads it when it
 * runs.
 */
using Game.Scripts;
using Game.Scripts.Events;
using Game.Transitions;
using Ixtarex.Engine;
using System.Linq;

namespace Game.Characters.Animators
{
    [Component("Animations/CharacterAnimationController/HiroHamadaRobot")]
    public class HiroHamadaRobot : Component
    {
        public string LaunchVfxTemplateName { get; set; }
        public string FlipAnimationClipName { get; set; }
        public string SpinAnimationClipName { get; set; }

        public Time LaunchVfxDelay { get; set; }
        public Time TransitioningDelay { get; set; }
        public Time FlipAnimationDelay { get; set; }
        public Time SpinAnimationDelay { get; set; }

        public MaterialComponent BallMaterialComponent { get; set; }
        public EmbeddedAnimatorComponent EmbeddedAnimatorController { get; set; }

        public Vector3 FlipFromWorldPositionOffset { get; set; }
        public Vector3 FlipToWorldPositionOffset { get; set; }

        public RelativePositionSettings FlipTransitioningSettings { get; set; }

        public System.Collections.Generic.Dictionary<string, Vector2> TexOffsetByTileTag { get; set; }

        // Where the Hero will Flip to next.
        public Vector3 FlipToWorldPosition { get; set; }

        public void SetBallColorByTileTag(string tileTag)
        {
            // The matched offset goes into the material's property; a tag with no match writes the
            // default Vector2.
            string propertyName = "TexOffset";
            var textureOffsetValue = GetTexOffsetByTileTag(tileTag);

            BallMaterialComponent.SetPropertyValue(propertyName, textureOffsetValue);
        }

        public void StartAnimationSkillUse()
        {
            // Schedule actions
            var spinClipLength = GetAnimationClipLength(SpinAnimationClipName);
            // Destruction waits for the spin to start and then play to its end, e.g. a
            // SpinAnimationDelay of 400 ms plus a clip length of 1200 gives 1600 ms.
            var cleanupDelay = SpinAnimationDelay + spinClipLength;

            DelayedAction.AddComponent(GameObject, TransitioningDelay, StartTransitioning);
            DelayedAction.AddComponent(GameObject, LaunchVfxDelay, CreateLaunchVfx);
            DelayedAction.AddComponent(GameObject, FlipAnimationDelay, Flip);
            DelayedAction.AddComponent(GameObject, SpinAnimationDelay, Spin);
            DelayedAction.AddComponent(GameObject, cleanupDelay, GameObject.Destroy);
        }

        private Vector2 GetTexOffsetByTileTag(string tileTag)
        {
            // Matching is case-insensitive and by substring, so key "red" matches tag
            // "Tile_RED_2". The first matching entry in dictionary enumeration order wins, and
            // with no match FirstOrDefault yields a default pair whose Value is the default
            // Vector2.
            return TexOffsetByTileTag.FirstOrDefault(texOffsetByTileTag =>
            {
                var key = texOffsetByTileTag.Key.ToLower();
                return tileTag.ToLower().Contains(key);
            }).Value;
        }

        private Time GetAnimationClipLength(string clipName)
        {
            int index = EmbeddedAnimatorController.GetClipIndex(clipName);
            float length = EmbeddedAnimatorController.GetClipLength(index);

            // The clip length is read as milliseconds.
            return Time.FromMilliseconds(length);
        }

        private void StartTransitioning()
        {
            var toPosition = FlipToWorldPosition + FlipToWorldPositionOffset;

            // The move starts from wherever the object is when this runs, so any earlier change of
            // position shifts the start of the path.
            Transitioning.Builder
                .Position(GameObject, ReferenceMode.World)
                .From(GameObject.WorldPosition)
                .To(toPosition)
                .Duration(FlipTransitioningSettings.Duration)
                .Ease(FlipTransitioningSettings.EaseBaseFunction, FlipTransitioningSettings.EaseDirection)
                .Build();
        }

        private void Flip()
        {
            // Moves the object by the offset and clears any rotation before the flip clip
            // restarts.
            GameObject.WorldPosition += FlipFromWorldPositionOffset;
            GameObject.WorldRotation = Quaternion.Identity;

            ResetEmbeddedAnimatorController(FlipAnimationClipName);
        }

        private void Spin()
        {
            ResetEmbeddedAnimatorController(SpinAnimationClipName);
        }

        private void ResetEmbeddedAnimatorController(string clipName)
        {
            // A zero transition length switches clips without blending, and TimeMS 0 with
            // TimeScale 1 plays the new clip from its start at normal speed.
            EmbeddedAnimatorController.CurrentClipName = clipName;
            EmbeddedAnimatorController.TimeScale = 1;
            EmbeddedAnimatorController.TransitionLength = 0;
            EmbeddedAnimatorController.TimeMS = 0;
        }

        private void CreateLaunchVfx()
        {
            var eventManager = World.GetGlobalComponent<EventManager>();
            // The VFX is spawned at the object's position flattened to Z 0; with no CreateVFX
            // handler nothing is created.
            var position = GameObject.WorldPosition.WithZ(0);

            eventManager.CreateVFX?.Invoke(LaunchVfxTemplateName, position, null);
        }
    }
}
