/*
 * Fits an authored path animation to a target by rotating and scaling the object so its
 * OriginalDirection maps onto the flat line from StartWorldPosition to EndWorldPosition. The
 * children of a "Mover" node get a compensating scale. No position is moved in code; completion is
 * reported through the embedded animator's events, or at once if there is no animator.
 */
using Game.Scripts;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Animation.FlyerAnimator.Movement
{
    public class PathMovement : Movement
    {
        public Vector3 StartWorldPosition { get; set; }
        public Vector3 OriginalDirection { get; set; }

        private EmbeddedAnimatorComponent Animator => GameObject.GetComponent<EmbeddedAnimatorComponent>();

        public override void SetupGameObjectForMovement()
        {
            TransformParameters transformParameters = CalculateTransformParameters();

            GameObject.Rotate(transformParameters.Rotation);
            GameObject.LocalScale = transformParameters.Scale;
            ScaleMoverChildren(transformParameters.ScaleInv);

            FinishMovement();
        }

        private TransformParameters CalculateTransformParameters()
        {
            var direction = (EndWorldPosition - StartWorldPosition).WithZ(0f);
            // Scale is the ratio of path lengths, so a 6-unit path against a 3-unit original
            // direction gives 2.
            var scale = direction.Length/OriginalDirection.Length;

            var normalizedOriginalDirection = OriginalDirection.GetNormalized();
            var normalizedDirection = direction.GetNormalized();
            var rotation = Quaternion.FromToRotation(normalizedOriginalDirection, normalizedDirection);

            var transformParameters = new TransformParameters();
            transformParameters.Init(scale, rotation);

            return transformParameters;
        }

        private void ScaleMoverChildren(Vector3 localScale)
        {
            var mover = GameObject.GetChildByName("Mover", true);
            var moverChildren = mover?.Children;
            // Without a Mover node or its children, the compensating scale is skipped.
            if (moverChildren == null) return;
            moverChildren.ForEach(childNode => childNode.LocalScale = localScale);
        }

        private void FinishMovement()
        {
            if (Animator != null)
            {
                Animator.EventHandlers += AnimatorEventHandler;
            }
            else
            {
                OnFinishMovement?.Invoke();
            }
        }

        private void AnimatorEventHandler(object sender, AnimatorEventArgs eventArgs)
        {
            string eventName = "StartImpactFX";
            // StartImpactFX invokes OnFinishMovement without unsubscribing, so the callback runs
            // again at clipEnd, which also detaches the handler.
            if (eventArgs.Name == "clipEnd")
            {
                Animator.EventHandlers -= AnimatorEventHandler;
                OnFinishMovement?.Invoke();
            }
            else if (eventArgs.Name == eventName)
            {
                OnFinishMovement?.Invoke();
            }
        }
    }

    public class TransformParameters
    {
        public Quaternion Rotation { get; private set; }
        public Vector3 Scale { get; private set; }
        public Vector3 ScaleInv { get; private set; }

        public void Init(float scale, Quaternion rotation)
        {
            // The inverse carries an extra factor of 0.1, so scale 2 gives children 0.05 rather
            // than 0.5.
            var scaleInv = (1f / scale) * 0.1f;
            Rotation = rotation;
            Scale = new Vector3(scale, scale, scale);
            ScaleInv = new Vector3(scaleInv, scaleInv, scaleInv);
        }
    }
}
