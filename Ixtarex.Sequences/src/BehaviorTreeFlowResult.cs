/*
 * Four outcomes a behavior tree step can report, including still running and undefined.
 */
namespace Ixtarex.Sequences {
    public enum BehaviorTreeFlowResult {
      Success,
      Failure,
      Running,
      Undefined
    }
}
