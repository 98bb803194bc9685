using Game.Scripts;
using Game.Scripts.Events;
using UserInterface.Utils;
using Game.Scripts.Stages;
using Ixtarex.Engine;
using Ixtarex.Logs;
using Game.Tutorials;
using Game.Scripts.TapLogic;
using Game.Utils;
using Game.Tracking;

namespace UserInterface.Tutorials
{
    /// <summary>
    /// Walks through numbered tooltips one at a time, pausing between them with taps disabled, then
    /// unlocks pause, boosters and booster generation for free play until the level ends.
    /// </summary>
    public class MultipleStepObjectTutorial : TutorialBase<MultipleStepObjectTutorial.Step>
    {
        /// <summary>
        /// Order matters: GoToNextStep advances to the next value, and the tooltip loop runs from
        /// StepLoopStart to StepLoopEnd, with StepLoopEnd jumping back to StepLoopStart.
        /// </summary>
        public enum Step
        {
            WaitForTransition,
            StartingDelay,
            StepLoopStart,
            ShowTooltip,
            WaitForNext,
            StepLoopEnd,
            FreePlay,
            LevelEndSequence,
            Finished,
        }

        public SoftTutorialType TutorialType { get; }
        public override string ID { get => UITutorialUtils.GetIdBySoftTutorialType(TutorialType); }
        /// <summary>
        /// Pause after each tooltip before the next one starts; taps stay disabled meanwhile.
        /// </summary>
        public Time WaitingTimeBetweenSteps { get; set; } = Time.FromSeconds(1);
        /// <summary>
        /// Zero or less skips the delay step entirely without touching tap input.
        /// </summary>
        public Time StartingDelay { get; set; } = Time.FromSeconds(0);

        /// <summary>
        /// Starts at 0 and is incremented before each tooltip is shown, so the first tooltip shown
        /// is number 1.
        /// </summary>
        private int currentTooltip = 0;

        private readonly ShowTooltipStep showTooltipStep;

        private EventManager EventManager { get => Root.GetGlobalComponent<EventManager>(); }
        private GameLogic GameLogic { get => Root.GetGlobalComponent<GameLogic>(); }
        private FreeBlastTapLogic TapLogic { get => Root.GetGlobalComponent<FreeBlastTapLogic>(); }

        public MultipleStepObjectTutorial(SoftTutorialType tutorialType)
        {
            this.TutorialType = tutorialType;
            // Pause, boosters and booster generation stay off during the guided part and are only
            // turned back on in FreePlay.
            this.CanGenerateBoosters = false;
            this.PauseEnabled = false;
            this.BoostersEnabled = false;
            this.showTooltipStep = new ShowTooltipStep(this.TutorialType);
        }

        protected override void OnStart()
        {
            // Closing the intro or the level cancels the tutorial from any step; OnStop removes
            // these handlers again.
            this.EventManager.OnLevelIntroClosed += this.CancelTutorial;
            this.EventManager.OnLevelClosed += this.CancelTutorial;
            this.showTooltipStep.OnFinished += this.GoToNextStep;
        }

        protected override void OnStop()
        {
            this.EventManager.OnLevelIntroClosed -= this.CancelTutorial;
            this.EventManager.OnLevelClosed -= this.CancelTutorial;
            this.showTooltipStep.OnFinished -= this.GoToNextStep;
        }

        protected override void StartStep(Step step)
        {
            switch (step)
            {
                case Step.WaitForTransition:
                    EventManager.OnStageTransitionFinished += this.GoToNextStep;
                    break;
                case Step.StartingDelay:
                    this.HandleStartingDelayStep();
                    break;
                case Step.ShowTooltip:
                    // Incremented before showing, so FinishStep in EndStep receives the same
                    // number that StartStep received.
                    this.currentTooltip++;
                    this.showTooltipStep.StartStep(this.currentTooltip);
                    break;
                case Step.WaitForNext:
                    // Re-enabled by the next ShowTooltip or FreePlay path only through other code;
                    // this step itself never turns taps back on.
                    this.TapLogic.Enabled = false;
                    this.AddWaitForSomeActionCoroutine(this.WaitingTimeBetweenSteps);
                    break;
                // Only a marker for the loop's jump target; it moves straight on to ShowTooltip.
                case Step.StepLoopStart:
                    GoToNextStep();
                    break;
                case Step.StepLoopEnd:
                    this.HandleStepLoopEndStep();
                    break;
                case Step.FreePlay:
                    this.HandleFreePlayStep();
                    break;
                case Step.LevelEndSequence:
                    EventManager.OnLevelFinished += this.GoToNextStep;
                    break;
                default:
                    break;
            }
        }

        protected override void EndStep(Step step)
        {
            switch (step)
            {
                case Step.WaitForTransition:
                    EventManager.OnStageTransitionFinished -= this.GoToNextStep;
                    break;
                case Step.StartingDelay:
                    // Runs even when the delay was skipped, so taps are enabled before the first
                    // tooltip either way.
                    this.TapLogic.Enabled = true;
                    break;
                case Step.ShowTooltip:
                    this.showTooltipStep.FinishStep(this.currentTooltip);
                    break;
                case Step.FreePlay:
                    this.GameLogic.OnLevelEnding -= this.OnLevelEnding;
                    this.EventManager.OnLevelFinished -= this.OnLevelFailed;
                    break;
                case Step.LevelEndSequence:
                    this.EventManager.OnLevelFinished -= this.GoToNextStep;
                    break;
                default:
                    break;
            }
        }

        private void HandleStartingDelayStep()
        {
            if (this.StartingDelay.Seconds > 0)
            {
                this.TapLogic.Enabled = false;
                this.AddWaitForSomeActionCoroutine(this.StartingDelay);
            }
            else
            {
                GoToNextStep();
            }
        }

        private void HandleStepLoopEndStep()
        {
            // Loops again only while tiles exist for the next tooltip number; e.g. after tooltip 2
            // it checks for tiles of step 3, and with none it falls through to FreePlay.
            if (StepTileFinder.HasAnyTile(this.currentTooltip + 1))
            {
                GoToStep(Step.StepLoopStart);
            }
            else
            {
                GoToNextStep();
            }
        }

        private void HandleFreePlayStep()
        {
            this.TapLogic.Enabled = true;
            this.CanGenerateBoosters = true;
            this.PauseEnabled = true;
            this.BoostersEnabled = true;
            this.GameLogic.OnLevelEnding += this.OnLevelEnding;
            this.EventManager.OnLevelFinished += this.OnLevelFailed;
        }
    }
}
