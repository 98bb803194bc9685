/*
 * Turns one PianoFeature jump into an awaitable task: StartTask starts the jump, and the
 * OnJumpEnded event later completes the task with true and removes its own handler.
 */
using System.Threading.Tasks;

namespace Game.Scripts.TenLevelChallengePianoFeature
{
    public class PianoPlay
    {
        private readonly PianoFeature pianoFeature;
        public Task<bool> Task => taskCompletion?.Task;
        private readonly TaskCompletionSource<bool> taskCompletion;

        public PianoPlay(PianoFeature pianoFeature)
        {
            this.pianoFeature = pianoFeature;
            this.taskCompletion = new TaskCompletionSource<bool>();
        }

        public void StartTask()
        {
            pianoFeature.Play();
            // The handler is attached after Play, so an OnJumpEnded raised during Play itself is
            // not seen.
            pianoFeature.CharacterEventHandler.OnJumpEnded += CompleteTask;
        }

        private void CompleteTask()
        {
            taskCompletion.SetResult(true);
            pianoFeature.CharacterEventHandler.OnJumpEnded -= CompleteTask;
        }
    }
}
