/*
 * Values advanced each frame by Update with a delta time; the generic form adds settable current
 * and target values.
 */
using Ixtarex.Engine;

namespace Game.Utils.Transitioning
{
    public interface ITransitioning
    {
        bool IsTransitioning { get; }
        void Update(Time deltaTime);
    }

    public interface ITransitioning<TValue> : ITransitioning
    {
        TValue Current { get; set; }
        TValue Target { get; set; }
    }
}
