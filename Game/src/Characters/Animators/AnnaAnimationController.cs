/*
 * Throws one flyer per tile of the activated cluster, paced by the animator's "throw" events.
 * Activation copies the cluster's tiles and resets a cursor. Each throw advances the cursor and
 * launches a flyer whose end starts an impact effect on that tile. Activation does nothing when no
 * character skill is set.
 */
using Game.Characters.Animators.Decoration;
using Game.Scripts;
using Game.Scripts.CharacterSkills;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Characters.Animators
{
    [Component("Animations/CharacterAnimationController/Anna")]
    public class AnnaAnimationController : CharacterAnimationController
    {
        List<Tile> targets = null;
        int idx = 0;
        protected override void OnSkillClusterActivated(Cluster cluster)
        {
            if (CharacterSkill != null)
            {
                HighlightTiles(cluster);
                targets = cluster.TilesInCluster.ToList();
                idx = 0;
                FlyerCount = cluster.Count;  
            }
        }

        protected override void Animator_EventHandlers(object sender, AnimatorEventArgs e)
        {
            base.Animator_EventHandlers(sender, e);
            switch (e.Name)
            {
                case "throw":
                    // Each "throw" event consumes up to two tiles. With five tiles, three events
                    // launch all five, and the second call of the third event finds the cursor at
                    // the end and launches nothing.
                    Throw(e);
                    Throw(e);
                    break;
                default: return;
            }
        }

        private void Throw(AnimatorEventArgs e)
        {
            if (targets != null)
            {
                if (idx < targets.Count)
                {
                    Tile targetTile = targets[idx];
                    StartFlyerFX(targetTile, () => StartImpactFX(targetTile, OnFlyerEnd));
                    idx++;
                }
                if (idx > targets.Count)
                {
                    targets = null;
                }
            }
        }
    }
}
