/*
 * Reports whether a score changed and plays its animation as an awaitable bool task.
 */
using System.Threading.Tasks;

namespace UserInterface
{
    internal interface IScoreChangeAnimation
    {
        bool IsScoreChanged { get; }

        Task<bool> ShowScoreAnimation();
    }
}
