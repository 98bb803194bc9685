/*
 * Places a single skill effect at a height taken from the shuffle skill's area of effect. That
 * height is the bottom Y of its first bounding area, clamped into the safe area's Y range and
 * added to FxPositionOffset. The flyer goes to that point, then an impact plays there before
 * OnFlyerEnd.
 */
using Game.Characters.Animators.Decoration;
using Game.Characters.Utils;
using Game.Scripts;
using Game.Scripts.CharacterSkills;
using Game.Scripts.TapLogic;

using Ixtarex.Engine;


namespace Game.Characters.Animators
{
    [Component("Animations/CharacterAnimationController/Belle")]
    internal class BelleAnimationController : DecorableCharacterAnimationController
    {
        public Vector3 FxPositionOffset { get; set; }

        protected override void OnSkillClusterActivated_Base(Cluster cluster)
        {
            if (CharacterSkill != null)
            {
                HighlightTiles(cluster);
                var areaOfEffect = ((ShuffleSkill)Character.Skill).AreaOfEffect;
                float graphicsHeight = areaOfEffect.GetFirstAreaBounding().MinEdge.Y;
                // For example, a bottom Y of 250 with a safe Y range of 0 to 200 gives 200.
                float clampedGraphicsHeight = GameMath.Clamp(graphicsHeight, SafeAreaMin.Y, SafeAreaMax.Y);
                Vector3 fxPosition = FxPositionOffset + new Vector3(0.0f, clampedGraphicsHeight, 0.0f);
                StartFlyerFX(fxPosition, () => StartImpactFX(fxPosition, OnFlyerEnd));
            }
        }
    }
}
