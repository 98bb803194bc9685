/*
 * Fluent setup of a position transition: start and end each come from a node, a fixed vector or a
 * provider function, Toward takes a node, and Duration and Ease set timing, with the ease
 * direction defaulting to InOut. Each setter returns the builder so calls chain; Build,
 * AsComponent or AsCompletionTask yields the result.
 */
using System;
using System.Threading.Tasks;
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Transitions.Builder
{
    public interface IPositionTransitioningBuilder
    {
        PositionTransitioning AsComponent { get; }
        Task AsCompletionTask { get; }
        IPositionTransitioningBuilder From(GameObject node);
        IPositionTransitioningBuilder From(Vector3 value);
        IPositionTransitioningBuilder From(Func<Vector3> valueProvider);
        IPositionTransitioningBuilder To(GameObject node);
        IPositionTransitioningBuilder To(Vector3 value);
        IPositionTransitioningBuilder To(Func<Vector3> valueProvider);
        IPositionTransitioningBuilder Toward(GameObject node);
        IPositionTransitioningBuilder Duration(Time duration);
        IPositionTransitioningBuilder Ease(EaseHelper.BaseFunction baseFunction, EaseHelper.Direction direction = EaseHelper.Direction.InOut);
        PositionTransitioning Build();
    }
}
