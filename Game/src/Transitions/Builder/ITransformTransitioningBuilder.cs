/*
 * Fluent builder for a whole-transform transition, taking endpoints from nodes or Transform values
 * rather than providers, and yielding a combined TransformTransitioningBuilderResult through Build
 * or AsComponents. Setters chain by returning the interface.
 */
using System.Threading.Tasks;
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Transitions.Builder
{
    public interface ITransformTransitioningBuilder
    {
        TransformTransitioningBuilderResult AsComponents { get; }
        Task AsCompletionTask { get; }
        ITransformTransitioningBuilder From(GameObject node);
        ITransformTransitioningBuilder From(Transform transform);
        ITransformTransitioningBuilder To(GameObject node);
        ITransformTransitioningBuilder To(Transform transform);
        ITransformTransitioningBuilder Toward(GameObject node);
        ITransformTransitioningBuilder Duration(Time duration);
        ITransformTransitioningBuilder Ease(EaseHelper.BaseFunction baseFunction);
        TransformTransitioningBuilderResult Build();
    }
}
