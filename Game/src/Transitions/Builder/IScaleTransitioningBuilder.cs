/*
 * Fluent scale transition setup over Vector3 values from nodes, constants or providers, with
 * duration and ease; unlike the position and rotation builders it has a second Build overload
 * taking ScaleSettings. Chained setters return the same interface.
 */
using System;
using System.Threading.Tasks;
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Transitions.Builder
{
    public interface IScaleTransitioningBuilder
    {
        ScaleTransitioning AsComponent { get; }
        Task AsCompletionTask { get; }
        IScaleTransitioningBuilder From(GameObject node);
        IScaleTransitioningBuilder From(Vector3 value);
        IScaleTransitioningBuilder From(Func<Vector3> valueProvider);
        IScaleTransitioningBuilder To(GameObject node);
        IScaleTransitioningBuilder To(Vector3 value);
        IScaleTransitioningBuilder To(Func<Vector3> valueProvider);
        IScaleTransitioningBuilder Toward(GameObject node);
        IScaleTransitioningBuilder Duration(Time duration);
        IScaleTransitioningBuilder Ease(EaseHelper.BaseFunction baseFunction);
        ScaleTransitioning Build();
        ScaleTransitioning Build(ScaleSettings settings);
    }
}
