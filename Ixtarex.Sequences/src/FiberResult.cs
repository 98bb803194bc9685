/*
 * Outcomes a fiber run can report: completed, pending, breakpoint or error.
 */
namespace Ixtarex.Sequences
{
    public enum FiberResult
    {
        Completed,
        Pending,
        Breakpoint,
        Error
    }
}
