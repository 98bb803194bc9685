/*
 * Aims a three-shot skill at a cluster. On activation it highlights the tiles and measures the
 * target's angle from the top-left safe-area corner, within the angle the two corners span from
 * the character. The resulting fraction forces the clip time so the pose faces the target. Each
 * shoot event launches a flyer; only the first chains an impact effect at the target before
 * OnFlyerEnd.
 */
using System;
using Game.Scripts;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Game.Characters.Animators
{
    [Component(@"Animations/CharacterAnimationController/Stitch", Target = ComponentTarget.GameObject, AllowMultiple = false)]
    public class StitchAnimationController : CharacterAnimationController
    {
        const int kShootCount = 3;

        public Vector3 MagicOffsetLeft { get; set; } = new Vector3(0, 0, 0);
        public Vector3 MagicOffsetRight { get; set; } = new Vector3(0, 0, 0);


        protected override void OnSkillClusterActivated(Cluster cluster)
        {
            // Without a skill nothing is highlighted or aimed.
            if (CharacterSkill == null)
            {
                return;
            }

            HighlightTiles(cluster);

            // Both counters start at three; shootCount drops on each shot so the first can be told
            // apart.
            FlyerCount = shootCount = kShootCount;

            targetPos = cluster.FirstTile.GameObject.WorldPosition;
            var safeArea = this.World.GetGlobalComponent<Level>().SafeArea;
            SafeAreaMin = safeArea.MinEdge + MagicOffsetLeft;
            SafeAreaMax = safeArea.MaxEdge + MagicOffsetRight;

            Vector3 vecTargetDirOrigin = (targetPos - this.GameObject.WorldPosition).WithZ(0);
            // Top-left corner: min X with max Y.
            Vector3 vecSafeAreaMinOrigin = (SafeAreaMin.WithY(SafeAreaMax.Y) - this.GameObject.WorldPosition).WithZ(0);
            Vector3 vecSafeAreaMaxOrigin = (SafeAreaMax - this.GameObject.WorldPosition).WithZ(0);
            Vector3 vecActorDownOrigin = Vector3.Down;

            vecTargetDirOrigin.Normalize();
            vecSafeAreaMinOrigin.Normalize();
            vecSafeAreaMaxOrigin.Normalize();

            // Each direction becomes a rotation from straight down, so angles between them are
            // measured from one reference.
            Quaternion targetQuatOrigin = Quaternion.FromToRotation(vecActorDownOrigin, vecTargetDirOrigin);
            Quaternion safeMinQuatOrientation = Quaternion.FromToRotation(vecActorDownOrigin, vecSafeAreaMinOrigin);
            Quaternion safeMaxQuatOrientation = Quaternion.FromToRotation(vecActorDownOrigin, vecSafeAreaMaxOrigin);

            Angle angleSafeAreaRange = Quaternion.AngleBetween(safeMinQuatOrientation, safeMaxQuatOrientation);
            Angle angleActorToTarget = Quaternion.AngleBetween(safeMinQuatOrientation, targetQuatOrigin);

            // If the corners span 90 degrees and the target is 45 degrees from the first, the clip
            // is forced halfway, 0.5.
            float timePositionInClip = angleActorToTarget / angleSafeAreaRange;
            ForcedTime = timePositionInClip;
        }

        protected override void Animator_EventHandlers(object sender, AnimatorEventArgs e)
        {
            base.Animator_EventHandlers(sender, e);
            switch (e.Name)
            {
                case "shoot":
                    {
                        Shoot(e);
                        break;
                    }
            }
        }

        private void Shoot(AnimatorEventArgs e)
        {
            // Start lies along the start rotation's back axis, as far from the start position as
            // the target is, flattened to Z 0.
            Vector3 startGlobalPosition = SkillFlyerGlobalStartPosition + (SkillFlyerGlobalStartRotation * Vector3.Back * targetPos.Distance(SkillFlyerGlobalStartPosition)).WithZ(0);

            // shootCount is 3 only on the first shot after activation, so only that one triggers
            // the impact effect.
            if (shootCount >= kShootCount)
            {
                StartFlyerFX(startGlobalPosition, () => StartImpactFX(targetPos, OnFlyerEnd));
            }
            else
            {
                StartFlyerFX(startGlobalPosition, OnFlyerEnd);
            }
            shootCount--;
        }
        private int shootCount = 0;
        private Vector3 targetPos;
    }
}
