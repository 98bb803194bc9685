/*
 * Plays the Cogsworth skill: it highlights the activated cluster, flies one flyer to the first
 * position of the skill's area of effect, plays the impact there and finishes through OnFlyerEnd.
 * From activation until the skill-over event, every tile added to the board is also highlighted.
 * OnSkillOver removes both event handlers, so this extra highlighting lasts for one skill.
 */
using Game.BoardEffects;
using Game.Scripts;
using Game.Scripts.CharacterSkills;
using Game.Scripts.Events;
using Game.Scripts.TapLogic;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Characters.Animators
{
    [Component("Animations/CharacterAnimationController/Cogsworth")]
    class CogsworthAnimationController : CharacterAnimationController, IFastAccess
    {
        protected override void OnSkillClusterActivated(Cluster cluster)
        {
            EventManager eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnSkillOver += OnSkillOver;

            EventManager eventManager2 = World.GetGlobalComponent<EventManager>();
            eventManager2.OnTileAdded += OnTileAdded;

            HighlightTiles(cluster);

            FlyerCount = 1;

            Vector3 pos = (CharacterSkill as CogsworthSkill).AreaOfEffect.GetFirstAreaPosition().WithZ(10.0f);
            // The impact starts only when the flyer completes, at the same point, which sits at
            // depth 10.
            StartFlyerFX(pos, () => StartImpactFX(pos, OnFlyerEnd));
        }

        private void OnSkillOver()
        {
            EventManager eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnTileAdded -= OnTileAdded;

            EventManager eventManager2 = World.GetGlobalComponent<EventManager>();
            eventManager2.OnSkillOver -= OnSkillOver;
        }

        private void OnTileAdded(Scripts.Tile tile)
        {
            BoardEffectManager boardEffectManager = World.GetGlobalComponent<BoardEffectManager>();
            boardEffectManager.HighlightSkillTile(tile);
        }
    }
}
