/*
 * Shows a score on one embedded animator, whose clip names combine a two-digit level with a state
 * suffix. Setting Score jumps straight to that level's idle clip. AnimateToScore climbs one level
 * at a time when the target is higher, waiting for each progress clip. When the target is lower,
 * it plays a single reset clip from the current level instead. It then commits the target, which
 * shows that level's idle clip.
 */
using System.Threading.Tasks;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.VSS;

namespace Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent.ProgressBar
{
    [Component("Social Events/10 Level Challenge/Progress Bar/Score Controller")]
    public class ScoreController : Component
    {
        private int score;

        [AllowNull] public EmbeddedAnimatorComponent AnimatorComponent { get; set; }

        public int Score
        {
            get => score;
            set
            {
                score = value;
                // Not awaited; the idle clip starts and the setter returns immediately.
                PlayAnimation(score, State.Idle).FireAndForget();
            }
        }

        public async Task AnimateToScore(int score)
        {
            if (score == Score)
            {
                return;
            }

            if (score > Score)
            {
                await IncreaseScoreTo(score);
            }
            else
            {
                await ResetScore();
            }

            // After climbing, Score already equals the target, so this only replays idle; after a
            // reset, this is the actual jump down.
            Score = score;
        }

        private async Task IncreaseScoreTo(int score)
        {
            // Ends because each IncreaseScore raises Score by exactly one.
            while (score > Score)
            {
                await IncreaseScore();
            }
        }

        private async Task IncreaseScore()
        {
            PlayAudio("sfx_ui_challenge_gainlevel_progressbar_up_lp");

            // Plays the next level's progress clip before incrementing; the increment then
            // switches to that level's idle clip.
            await PlayAnimation(Score + 1, State.Progress);
            Score += 1;
        }

        private async Task ResetScore()
        {
            PlayAudio("sfx_ui_challenge_loselevel_progressbar_down");
            await PlayAnimation(Score, State.Reset);
            PlayAudio("sfx_ui_challenge_loselevel_progressbar_reach_zero");
        }

        private Task PlayAnimation(int score, State state)
        {
            // For example, score 7 gives "level-07-idle", "level-07" or "level-07-reset".
            return AnimatorComponent.PlayAnimation($"level{ScoreIndex(score)}{StateSuffix(state)}");
        }

        private string ScoreIndex(int score)
        {
            // D2 pads to at least two digits: 3 becomes "03" and 12 stays "12".
            return $"-{score:D2}";
        }

        private string StateSuffix(State state)
        {
            switch (state)
            {
                default:
                case State.Idle:
                    return "-idle";
                case State.Progress:
                    return string.Empty;
                case State.Reset:
                    return "-reset";
            }
        }

        private void PlayAudio(string actionLabel)
        {
            var audio = base.World.GetGlobalComponent<AudioGlobalActorComponent>();
            audio?.StartAction(actionLabel);
        }

        private enum State
        {
            Idle,
            Progress,
            Reset
        }
    }
}
