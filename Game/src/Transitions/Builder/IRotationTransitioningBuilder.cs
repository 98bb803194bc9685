/*
 * Same fluent shape as the position builder but over quaternions; its Ease takes only a base
 * function, with no direction parameter. Setters return the builder for chaining, and Build or the
 * AsComponent and AsCompletionTask properties yield the result.
 */
using System;
using System.Threading.Tasks;
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Transitions.Builder
{
    public interface IRotationTransitioningBuilder
    {
        RotationTransitioning AsComponent { get; }
        Task AsCompletionTask { get; }
        IRotationTransitioningBuilder From(GameObject node);
        IRotationTransitioningBuilder From(Quaternion value);
        IRotationTransitioningBuilder From(Func<Quaternion> valueProvider);
        IRotationTransitioningBuilder To(GameObject node);
        IRotationTransitioningBuilder To(Quaternion value);
        IRotationTransitioningBuilder To(Func<Quaternion> valueProvider);
        IRotationTransitioningBuilder Toward(GameObject node);
        IRotationTransitioningBuilder Duration(Time duration);
        IRotationTransitioningBuilder Ease(EaseHelper.BaseFunction baseFunction);
        RotationTransitioning Build();
    }
}
