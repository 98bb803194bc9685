/*
 * A condition stores one callback on Activate and calls it from Fulfilled, while subclasses hook
 * game events in RegisterEvents and UnregisterEvents. TutorialLevelCondition fires when a level
 * intro loads whose tutorials table entry is enabled and names this condition's tutorial type.
 */
using System;
using Game;
using Game.DataTables;
using Game.Scripts.Events;
using Game.Tutorials;
using Ixtarex.Engine;

namespace UserInterface.Tutorials
{
    public class TutorialCondition : ITutorialCondition
    {
        private event Action OnFulfilled;

        public void Activate(Action onFulfilled)
        {
            // Plain assignment, so a second Activate replaces the earlier callback instead of
            // adding to it.
            OnFulfilled = onFulfilled;
            RegisterEvents();
        }

        public void Deactivate()
        {
            UnregisterEvents();
            // After Deactivate, Fulfilled does nothing until the next Activate.
            OnFulfilled = null;
        }

        protected void Fulfilled()
        {
            OnFulfilled?.Invoke();
        }

        protected virtual void RegisterEvents() { }
        protected virtual void UnregisterEvents() { }
    }

    public class TutorialLevelCondition : TutorialCondition
    {
        public SoftTutorialType TutorialType { get; }

        public TutorialLevelCondition(SoftTutorialType targetTutorialType)
        {
            TutorialType = targetTutorialType;
        }

        protected override void RegisterEvents()
        {
            EventManager evMan = Root.GetGlobalComponent<EventManager>();
            evMan.OnLevelIntroLoaded += OnLevelIntroLoaded;
        }

        protected override void UnregisterEvents()
        {
            EventManager evMan = Root.GetGlobalComponent<EventManager>();
            evMan.OnLevelIntroLoaded -= OnLevelIntroLoaded;
        }

        protected virtual void OnLevelIntroLoaded(string levelId)
        {
            var tutorialDataList = Root.GetGlobalComponent<TutorialsDataTable>().Tutorials;
            // Only the first table entry for the level is checked. A level with no entry is
            // ignored.
            var tutorialData = tutorialDataList.Find(t => t.Level == levelId);
            if (tutorialData != null)
            {
                // Enum.TryParse accepts a member name or a number. A disabled entry, or an Id that
                // does not parse, never fulfills the condition.
                if (tutorialData.Enabled && Enum.TryParse(tutorialData.Id, out SoftTutorialType tutorial) &&
                    tutorial == TutorialType)
                {
                    Fulfilled();
                }
            }
        }
    }
}
