/*
 * Spawns one delayed VFX at each area selected by the character's current skill, but only when
 * that skill is an AreaSkill with an area of effect. On cluster activation it reads the selected
 * areas and wraps each area's world position in a provider. Each provider goes to the IVfxCreator
 * set in VfxCreatorComponent, which handles the delay and the spawning.
 */
using System;
using System.Collections.Generic;
using Game.Scripts.CharacterSkills;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Characters.Animators.Decoration
{
    [Component("Animations/CharacterAnimationControllerDecorators/ForEachAreaVfxCreator")]
    public class ForEachAreaVfxCreator : Decorator, IVfxCreator
    {
        /// <summary>
        /// This must be a component that implements IVfxCreator; otherwise VfxCreator below is null
        /// and CreateDelayedVfx throws a NullReferenceException.
        /// </summary>
        public Component VfxCreatorComponent { get; set; }

        private IVfxCreator VfxCreator => VfxCreatorComponent as IVfxCreator;

        /// <summary>
        /// This is null when the skill is not an AreaSkill or has no area of effect, and the
        /// null-conditional chain keeps those cases from throwing.
        /// </summary>
        private IReadOnlyList<GameObject> SelectedAreas => AreaSkill?.AreaOfEffect?.SelectedAreas;

        private AreaSkill AreaSkill => CharacterAnimationController.CharacterSkill as AreaSkill;

        public override void OnSkillClusterActivated(Cluster cluster)
        {
            var availableAreas = SelectedAreas;
            // The cluster argument is not consulted; only the skill's selected areas decide where
            // VFX appear.
            if (availableAreas == null) { return; }

            availableAreas.ForEach(CreateDelayedVfx);
        }

        public virtual void CreateDelayedVfx(GameObject worldPositionProvider) =>
            CreateDelayedVfx(() => worldPositionProvider.WorldPosition);

        public void CreateDelayedVfx(Func<Vector3> worldPositionProvider) =>
            VfxCreator.CreateDelayedVfx(worldPositionProvider);
    }
}
