/*
 * Lets an animated path object carry the flyer, instead of computing positions itself. On
 * construction, the VFX's "Start" child is turned from the animation's own direction toward the
 * fly direction and scaled to match the flight length. The "Mover" children are scaled back down
 * so they keep their size. GetPosition sets the embedded animator's time to the given progress so
 * the animation places the mover. It then returns the start point shifted by however far the
 * target has moved since construction.
 */
using System;
using Game.Scripts.Events;
using Ixtarex.Engine;
using Game.Flyer;
using Ixtarex.Engine.UI.Flash.Media;
using VFX = Ixtarex.Engine.UI.VFX.VFX;
using Ixtarex.Util;
using Game.Animation;
using FlyerAnimator = Game.Animation.FlyerAnimator;

namespace UserInterface.Flyers
{
    public class PathFlyerMovement : IFlyerMovement
    {
        private VFX             vfx                     = null;
        private GameObject      pathObj                 = null;
        private Vector3         initialTargetPosition   = default;
        private EmbeddedAnimatorComponent   animator    = null;
        private bool            disableRotation         = false;

        private FlyerPosition   startPosition           = default;
        private FlyerPosition   targetPosition          = default;

        public PathFlyerMovement(VFX vfx, EventManager.FlyerParameters flyerParams)
        {
            this.vfx                    = vfx;
            this.pathObj                = vfx.GameObject;
            this.startPosition          = flyerParams.StartPosition;
            this.targetPosition         = flyerParams.TargetPosition;
            this.disableRotation        = flyerParams.DisableRotation;

            // The target as it was at construction; later target movement is measured against it.
            initialTargetPosition       = targetPosition;
            animator                    = pathObj.GetComponent<EmbeddedAnimatorComponent>();
            
            vfx.RemovedFromStage        += Vfx_RemovedFromStage;

            Init();
        }

        /// <summary>
        /// Unsubscribes and drops the VFX reference once it leaves the stage.
        /// </summary>
        private void Vfx_RemovedFromStage(object sender, EventArgs e)
        {
            vfx.RemovedFromStage -= Vfx_RemovedFromStage;
            vfx = null;
        }

        /// <summary>
        /// The scale is the fly length over the animation length times 10, e.g. fly 200 and
        /// animation 40 give 50, and each Mover child gets 1/50 so only the path stretches.
        /// </summary>
        internal void Init()
        {
            FlyerAnimator.AnimationPathDirectionByNameContainer animDirContainer = new FlyerAnimator.AnimationPathDirectionByNameContainer();

            Vector3 animationDirection      = animDirContainer.GetDirectionByGameObject(pathObj);

            Vector3 normalizedAnimationDirection    = animationDirection.GetNormalized();

            // Z is zeroed so only the 2D direction drives the rotation.
            Vector3 flyDirection                    = (targetPosition.GetPosition() - startPosition.GetPosition()).WithZ(0f);
            Vector3 normalizedFlyDirection          = flyDirection.GetNormalized();

            Quaternion desiredRotation              = Quaternion.FromToRotation(normalizedAnimationDirection, normalizedFlyDirection);

            float heightScale = flyDirection.Length / animationDirection.Length;
            heightScale *= 10;

            GameObject pathStart                = pathObj.GetChildByName("Start");
            pathStart.Rotate(desiredRotation);
            pathStart.LocalScale                = new Vector3(heightScale, heightScale, heightScale);

            GameObject flyerMover               = pathStart.GetChildByName("Mover");
            flyerMover.Children.ForEach(c       => c.LocalScale = new Vector3(1f / heightScale, 1f / heightScale, 1f / heightScale));

            // Resets the Mover's world rotation so the carried objects stay upright whatever way
            // the path is turned.
            if (disableRotation)
            {
                flyerMover.WorldRotation        = Quaternion.Identity;
            }
        }

        /// <summary>
        /// The animation moves the mover, so the returned point only shifts the whole path, e.g. a
        /// target that moved from (100,50,0) to (110,50,0) adds (10,0,0) to the start.
        /// </summary>
        public Vector3 GetPosition(float progress)
        {
            SetProgress(progress);
            Vector3 positionOffset      = (Vector3)targetPosition - initialTargetPosition;

            Vector3 position            = startPosition + positionOffset;
            return position;
        }

        /// <summary>
        /// Skipped once the animator's object is disposed; the animator is refreshed only when
        /// progress changes, with a zero-length update.
        /// </summary>
        private void SetProgress(float progress)
        {
            if (animator.GameObject.IsDisposed() == true)
            {
                return;
            }

            if (animator.Time != progress)
            {
                animator.Time               = progress;
                animator.FakeUpdate(0f);
            }
        }
    }
}
