/*
 * Runs a tutorial as a step machine whose steps are the values of the enum TStep, in
 * Enum.GetValues order. Subclasses implement StartStep and EndStep. Start runs OnStart and then
 * the first step. GoToStep ends the current step, switches to the new one and starts it; on
 * reaching the last value it runs OnStop and raises OnFinished. CancelTutorial ends the current
 * step, hides the tutorial UI, reports a skip if tracked progress is pending and raises
 * OnCancelled. Helpers advance the step after a delay, on a menu, on a property value or on a won
 * level, and subclasses set the public flags that say what the tutorial allows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Game;
using Game.DataTables;
using Game.LevelEnd;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Scripts.TapLogic;
using Game.Tracking;
using Game.Tracking.DataClasses;
using Game.Tutorials;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Firebase.Crashlytics;
using UserInterface.Screens;
using UserInterface.Utils;

namespace UserInterface.Tutorials
{
    /// <summary>
    ///     The TutorialBase is the base type for our tutorial. It takes a TStep type indicating
    ///     the various steps of your tutorial.
    /// </summary>
    public abstract class TutorialBase<TStep> : ITutorial
        where TStep : struct, IComparable
    {
        /// <summary>
        /// Computed once per TStep type, since a generic class has separate static fields for each
        /// type argument. Values are ordered by underlying value: for A=0, B=1, C=2 the order is A,
        /// B, C, and lastStep is C.
        /// </summary>
        private static readonly IReadOnlyList<TStep> steps = Enum.GetValues(typeof(TStep)).Cast<TStep>().ToList();
        /// <summary>
        /// An enum with no values makes Last throw, which fails the type initializer.
        /// </summary>
        private static readonly TStep lastStep = steps.Last();
        private bool boostersEnabled;
        private bool pauseEnabled;
        public abstract string ID { get; }

        protected abstract void StartStep(TStep step);
        protected abstract void EndStep(TStep step);

        /// <summary>
        /// True once GoToStep has reached the last value. It is true from the start if the default
        /// value is already the last one.
        /// </summary>
        public bool Finished => CurrentStep.Equals(LastStep);

        /// <summary>
        /// default(TStep) is the zero value, which need not be the first entry of steps or even a
        /// defined member.
        /// </summary>
        public TStep FirstStep { get; } = default(TStep);

        public CharacterData ForcedCharacter { get; protected set; }

        public string CurrentStepName => CurrentStep.ToString();

        public TStep LastStep { get; } = lastStep;

        public bool StartWithLevel { get; protected set; } = false;
        public bool ShowLevelRequirements { get; protected set; } = true;
        public bool SkillEnabled { get; protected set; } = true;

        public bool BoostersEnabled
        {
            get => boostersEnabled;
            protected set
            {
                boostersEnabled = value;
                // Every assignment raises the visibility event, even when the value is unchanged.
                Root.GetGlobalComponent<EventManager>().OnSetBoostersVisible?.Invoke(value);
            }
        }

        public bool PauseEnabled
        {
            get => pauseEnabled;
            protected set
            {
                pauseEnabled = value;
                Root.GetGlobalComponent<EventManager>().OnPauseEnabledChanged?.Invoke();
            }
        }

        public bool NarrativeCloseEnabled { get; protected set; } = true;
        public bool ShouldBlockCamera { get; protected set; } = false;

        public bool FakeNarrativeCost { get; protected set; } = false;

        public bool ShowCharacterTokenReward { get; protected set; } = true;

        public bool ShowCharacterSelectorToTopSceneAnimation { get; protected set; } = true;

        public TStep CurrentStep { get; private set; }
        public bool BoardEdgeFadeEnabled { get; protected set; } = true;
        public string GeneratablePowerUp { get; protected set; } = null;
        public bool ShowTopBarAfter { get; protected set; } = true;
        public bool CanGenerateBoosters { get; protected set; } = true;
        public bool HideBoostersAtStart { get; protected set; } = false;
        public bool CloseEnabled { get; protected set; } = true;

        public bool IsLevelEndSequenceSkippable { get; protected set; } = true;
        protected GameTrackingComponent Tracking = Root.GetGlobalComponent<GameTrackingComponent>();

        protected readonly List<ICommand> allowedMainMenuCommands = new List<ICommand>();

        public IReadOnlyList<ICommand> AllowedMainMenuCommands => allowedMainMenuCommands;

        /// <summary>
        ///   Enumerates the names of the steps of the tutorial in the order of the values of the TStep type.
        /// </summary>
        public IEnumerable<string> EnumerateStepNames() => steps.Select(s => s.ToString());

        /// <summary>
        ///   Finds the next step based on EnumerateStepNames' order.
        /// </summary>
        /// <remarks>Called at run-time each time you call GoToNextStep.</remarks>
        protected TStep FindNextStep() => steps.SkipWhile(s => s.CompareTo(CurrentStep) != 0).Skip(1).First();

        /// <summary>
        ///   Goes to the next step based on FindNextStep's result.
        /// </summary>
        protected void GoToNextStep() => GoToStep(FindNextStep());

        /// <summary> Overload of GoToNextStep that takes a parameter </summary>
        protected void GoToNextStep<T>(T a) => GoToNextStep();

        /// <summary> Overload of GoToNextStep that takes two parameters </summary>
        protected void GoToNextStep<T1, T2>(T1 _1, T2 _2) => GoToNextStep();

        /// <summary> Overload of GoToNextStep that takes three parameters </summary>
        protected void GoToNextStep<T1, T2, T3>(T1 _1, T2 _2, T3 _3) => GoToNextStep();

        public event Action OnFinished;
        public event Action OnCancelled;
        public string EventID { get; set; } = null;

        protected TutorialBase()
        {
            // Start does not set CurrentStep, so it relies on this initial value.
            CurrentStep = FirstStep;
        }

        /// <summary>
        ///   Starts the tutorial from the beginning calling OnStart and StartStep on the first step.
        /// </summary>
        public void Start()
        {
            OnStart();
            StartStep(FirstStep);
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnStop()
        {
        }

        public virtual void OnAppFocusLost()
        {
        }

        protected void GoToStep(TStep step)
        {
            // EndStep sees the old step before it is replaced. StartStep runs for the new step,
            // including the last one, before the finish handling below.
            EndStep(CurrentStep);
            CurrentStep = step;
            StartStep(CurrentStep);
            // Crash reports then carry the name of the step just entered.
            FirebaseCrashlytics.Instance.SetCustomKey("CurrentTutorialStep", CurrentStepName);
            if (Finished)
            {
                OnStop();

                OnFinished?.Invoke();

                // Reset to NONE so that a later CancelTutorial reports no skip.
                Tracking.LastStartedTutorialProgress = GameTrackingComponent.TutorialProgress.NONE;
            }
        }

        public void CancelTutorial()
        {
            EndStep(CurrentStep);
            OnStop();

            Tutorial.HideCover();
            Tutorial.HideTutorialHand();
            Tutorial.HideTutorialSpeechBubble();

            // The step in progress, if any, is reported as skipped before the progress is set to
            // none.
            if (Tracking.LastStartedTutorialProgress != GameTrackingComponent.TutorialProgress.NONE)
            {
                Tracking.TutorialInteraction(new TutorialInteractionArgs
                {
                    tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_ACTION_SKIP,
                    tutorialProgress = Tracking.LastStartedTutorialProgress
                });
            }

            Tracking.LastStartedTutorialProgress = GameTrackingComponent.TutorialProgress.NONE;

            OnCancelled?.Invoke();
        }

        /// <summary>
        /// Starts WaitForSomeAction as a coroutine owned by the UI components of Root; it advances
        /// exactly one step once the delay has passed.
        /// </summary>
        protected void AddWaitForSomeActionCoroutine(Time delay)
            => Root.Instance.UIComponents.AddComponent<Game.Scripts.Coroutine>(WaitForSomeAction(delay));

        protected IEnumerator WaitForSomeAction(Time delay)
        {
            var world = GameApplication.Instance.World;
            // Example: with TotalTime at 10 and a delay of 3, the loop yields once per pass until
            // TotalTime reaches 13, then calls GoToNextStep.
            Time endTime = world.TotalTime + delay;

            while (world.TotalTime < endTime)
            {
                yield return null;
            }

            GoToNextStep();
        }

        protected void WaitForMenu<TMenu>(Action<TMenu> result) where TMenu : Menu
        {
            MenuStackEventHandler handler = null;
            // Checks only after a stack change, so a TMenu already on top is not seen until the
            // next change. Changes with another menu on top are ignored.
            handler = (sender, args) =>
            {
                if (Root.Instance.MenuStack.Top is TMenu menu)
                {
                    // The handler removes itself before calling result, so result runs at most
                    // once.
                    Root.Instance.MenuStack.StackChanged -= handler;
                    result?.Invoke(menu);
                }
            };
            Root.Instance.MenuStack.StackChanged += handler;
        }

        protected void WaitForProperty<TValue>(
            INotifyPropertyChanged target,
            string propertyName,
            TValue expectedValue,
            Action<TValue> result)
        {
            PropertyChangedEventHandler handler = null;
            handler = (sender, args) =>
            {
                // if this is not the property we expect to change, don't do anything
                if (args.PropertyName != propertyName)
                {
                    return;
                }

                // get the value we want to compare
                var value = (TValue)target.GetType().GetProperty(propertyName).GetValue(target);

                // if the value is not the expected one, don't do anything
                if (!EqualityComparer<TValue>.Default.Equals(value, expectedValue))
                {
                    return;
                }

                // Unsubscribing before the callback means result runs only for the first matching
                // change.
                target.PropertyChanged -= handler;
                result?.Invoke(value);
            };
            target.PropertyChanged += handler;
        }

        /// <summary>
        /// Has an event-handler signature so it can be subscribed directly; any level failure
        /// cancels the tutorial.
        /// </summary>
        protected void OnLevelFailed(object sender, LevelFinishedEventArgs args) => CancelTutorial();

        protected void OnLevelEnding(LevelEndSequence obj)
        {
            // Advances only when GameLogic exists and its victory condition is fulfilled. A level
            // end without a win is ignored.
            if (Root.GetGlobalComponent<GameLogic>()?.VictoryCondition.Fulfilled == true)
            {
                GoToNextStep();
            }
        }
    }
}
