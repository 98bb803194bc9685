/*
 * Decides which social events apply to the level the player is on, using the event manager's
 * lists, the current level from LevelManager and the online connection state. OnStart caches the
 * three global components, so every other method depends on it having run first. Level matching is
 * shared: challenge events fit only challenge levels, and all others fit main or post-progress
 * levels. The multiplier checks scan valid events rather than running ones and skip the
 * RequiredLevel test.
 */
using Game.Levels;
using Game.Online;
using Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent;
using Game.SocialEvents.Scoring;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using System.Collections.Generic;
using System.Linq;

namespace Game.SocialEvents
{
    public class EventActivity : Component
    {
        SEMComponent sem;
        LevelManager levelManager;
        EasyOnlineComponent easyOnline;

		public override void OnStart()
		{
			sem = World.GetGlobalComponent<SEMComponent>();
			levelManager = World.GetGlobalComponent<LevelManager>();
			easyOnline = World.GetGlobalComponent<EasyOnlineComponent>();
		}

        public T GetFirstRunningEventOnCurrentLevel<T>() where T : SocialEvent
        {
            // Returns null when no running event of type T passes IsActiveOnCurrentLevel.
            return sem.RunningEvents.OfType<T>().Where(IsActiveOnCurrentLevel).FirstOrDefault();
        }

        public IEnumerable<SocialEvent> GetRunningEventsOnCurrentLevel()
        {
            return sem.RunningEvents.Where(IsActiveOnCurrentLevel);
        }

        public bool IsActiveOnCurrentLevel<T>(T socialEvent) where T : SocialEvent
        {
            var rightLevel = IsOnAppropriateLevel(socialEvent, levelManager.CurrentLevel);
            // Both level type and progress must match; with RequiredLevel 10 and 9 levels
            // completed, the event is inactive.
            var levelCompleted = levelManager.LevelsCompleted >= socialEvent.RequiredLevel;
            return rightLevel && levelCompleted;
        }

        private bool IsOnAppropriateLevel(SocialEvent socialEvent, LevelInfo currentLevel)
        {
            // A null current level makes every event inapplicable.
            if (currentLevel == null)
            {
                return false;
            }

            if (socialEvent is TenLevelChallengeEvent)
            {
                return currentLevel.Type == LevelType.LevelChallenge;
            }
            else
            {
                return currentLevel.Type == LevelType.Main || currentLevel.Type == LevelType.PostProgress;
            }
        }

        public bool IsScoreMultiplierActiveOnCurrentLevel()
        {
            if (levelManager.CurrentLevel == null)
            {
                return false;
            }

            // Uses the scoring's eligibility test, whereas IsCurrentLevelScoreMultipliedByAnyEvent
            // below requires HasScoreMultiplier.
            var activeEventsWithMultipliers = sem.ValidEvents
                .Where(ev => ev.GetScoring().IsEligibleForScoreMultiplier() && IsEventContentShowable(ev));

            return activeEventsWithMultipliers.Any(ev => IsOnAppropriateLevel(ev, levelManager.CurrentLevel));
        }

        public bool IsCurrentLevelScoreMultipliedByAnyEvent()
        {
            if (levelManager.CurrentLevel == null)
            {
                return false;
            }

            var activeEventsWithMultipliers = sem.ValidEvents
                .Where(ev => ev.GetScoring().HasScoreMultiplier && IsEventContentShowable(ev));

            return activeEventsWithMultipliers.Any(ev => IsOnAppropriateLevel(ev, levelManager.CurrentLevel));
        }

        /// <summary>
        /// Offline events are always showable; any other event needs an ONLINE connection status.
        /// The SocialEvent overload below applies the same rule.
        /// </summary>
        public bool IsEventContentShowable(IShowableEventContent socialEvent)
        {
            if (socialEvent.IsOfflineEvent)
            {
                return true;
            }

            return easyOnline.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.ONLINE;
        }

        public bool IsEventContentShowable(SocialEvent socialEvent)
        {
            if (socialEvent.IsOfflineEvent)
            {
                return true;
            }

            return easyOnline.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.ONLINE;
        }
    }
}
