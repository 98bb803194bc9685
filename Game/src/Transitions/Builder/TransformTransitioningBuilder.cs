/*
 * Drives position, rotation and scale together by holding one single-property builder for each and
 * forwarding every setter to all three. Building attaches three independent components, one per
 * property, all to the same target. The completion task finishes only when all three have
 * finished. Position and rotation keep their own reference modes, while scale is always local.
 */
using System.Threading.Tasks;
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Transitions.Builder
{
    public class TransformTransitioningBuilder : ITransformTransitioningBuilder
    {
        private readonly GameObject target;
        
        /// <summary>
        /// The three sub-builders are created once and hold all the state. This class only fans
        /// calls out to them.
        /// </summary>
        private readonly PositionTransitioningBuilder positionBuilder;
        private readonly RotationTransitioningBuilder rotationBuilder;
        private readonly ScaleTransitioningBuilder scaleBuilder;
        
        
        public TransformTransitioningBuilderResult AsComponents => Build();
        
        /// <summary>
        /// This reads each sub-builder's AsCompletionTask, which builds all three components.
        /// Task.WhenAll completes when all three tasks do and ends cancelled if any component is
        /// destroyed early. Reading AsComponents as well attaches a second set of three.
        /// </summary>
        public Task AsCompletionTask => Task.WhenAll(positionBuilder.AsCompletionTask, rotationBuilder.AsCompletionTask, scaleBuilder.AsCompletionTask);

        
        public TransformTransitioningBuilder(GameObject target, ReferenceMode positionReferenceMode = ReferenceMode.Local,
            ReferenceMode rotationReferenceMode = ReferenceMode.Local)
        {
            this.target = target;
            
            // A null target fails here, because each sub-builder constructor throws
            // ArgumentNullException.
            positionBuilder = new PositionTransitioningBuilder(target, positionReferenceMode);
            rotationBuilder = new RotationTransitioningBuilder(target, rotationReferenceMode);
            scaleBuilder = new ScaleTransitioningBuilder(target);
        }
        
        
        /// <summary>
        /// Each sub-builder reads the node in its own mode: position and rotation by their
        /// reference modes, scale always local.
        /// </summary>
        public ITransformTransitioningBuilder From(GameObject node)
        {
            positionBuilder.From(node);
            rotationBuilder.From(node);
            scaleBuilder.From(node);
            return this;
        }


        /// <summary>
        /// The transform's components are passed unchanged, and each sub-builder hands them to its
        /// component together with its own reference mode.
        /// </summary>
        public ITransformTransitioningBuilder From(Transform transform)
        {
            positionBuilder.From(transform.Translation);
            rotationBuilder.From(transform.Rotation);
            scaleBuilder.From(transform.Scale);
            return this;
        }


        public ITransformTransitioningBuilder To(GameObject node)
        {
            positionBuilder.To(node);
            rotationBuilder.To(node);
            scaleBuilder.To(node);
            return this;
        }


        public ITransformTransitioningBuilder To(Transform transform)
        {
            positionBuilder.To(transform.Translation);
            rotationBuilder.To(transform.Rotation);
            scaleBuilder.To(transform.Scale);
            return this;
        }


        /// <summary>
        /// All three end points follow the node live, each re-read whenever its component asks for
        /// it.
        /// </summary>
        public ITransformTransitioningBuilder Toward(GameObject node)
        {
            positionBuilder.Toward(node);
            rotationBuilder.Toward(node);
            scaleBuilder.Toward(node);
            return this;
        }


        public ITransformTransitioningBuilder Duration(Time duration)
        {
            positionBuilder.Duration(duration);
            rotationBuilder.Duration(duration);
            scaleBuilder.Duration(duration);
            return this;
        }


        /// <summary>
        /// Only the base function is shared. Position's direction resets to InOut, and rotation and
        /// scale have no direction setting.
        /// </summary>
        public ITransformTransitioningBuilder Ease(EaseHelper.BaseFunction baseFunction)
        {
            positionBuilder.Ease(baseFunction);
            rotationBuilder.Ease(baseFunction);
            scaleBuilder.Ease(baseFunction);
            return this;
        }


        public TransformTransitioningBuilderResult Build()
        {
            // The components are attached in the order position, rotation, scale, and each runs on
            // its own.
            return new TransformTransitioningBuilderResult(positionBuilder.AsComponent, rotationBuilder.AsComponent, scaleBuilder.AsComponent);
        }
    }
    

    /// <summary>
    /// Holds the three components from one Build call so a caller can watch or remove each one
    /// separately.
    /// </summary>
    public class TransformTransitioningBuilderResult
    {
        public PositionTransitioning PositionTransitioning { get; }
        
        public RotationTransitioning RotationTransitioning { get; }
        
        public ScaleTransitioning ScaleTransitioning { get; }


        public TransformTransitioningBuilderResult(PositionTransitioning positionTransitioning, RotationTransitioning rotationTransitioning, ScaleTransitioning scaleTransitioning)
        {
            PositionTransitioning = positionTransitioning;
            RotationTransitioning = rotationTransitioning;
            ScaleTransitioning = scaleTransitioning;
        }
    }
}
