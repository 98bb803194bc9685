/*
 * Plays pending score-change animations in sequence with UI input disabled. Only animators
 * reporting a change run. If one reports that it changed the screen stack, the loop stops and
 * input is left disabled; otherwise input is re-enabled at the end.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UserInterface.Commands;

namespace UserInterface.MainMenuCommands
{
    internal class ShowEventScoreChanges : AsyncCommand
    {
        /// <summary>
        /// Enumerated in both CanExecute and ExecuteAsync, so a lazy sequence is evaluated again
        /// each time.
        /// </summary>
        private IEnumerable<IScoreChangeAnimation> animators;

        public ShowEventScoreChanges(IEnumerable<IScoreChangeAnimation> animators)
        {
            this.animators = animators;
        }

        public override bool CanExecute()
        {
            return animators.Any(animator => animator.IsScoreChanged);
        }

        public override async Task ExecuteAsync()
        {
            FlashTools.DisableUiInput(true);

            bool stackChanged = false;

            foreach(var animator in animators)
            {
                if(animator.IsScoreChanged)
                {
                    stackChanged = await animator.ShowScoreAnimation();

                    if(stackChanged)
                    {
                        break;
                    }
                }
            }

            if(!stackChanged)
            {
                FlashTools.DisableUiInput(false);
            }
        }
    }
}
