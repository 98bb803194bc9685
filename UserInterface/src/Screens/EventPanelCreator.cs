/*
 * Builds the UI progress panels for the social events running on the current level, which it looks
 * up through the global EventActivity component. A single progress panel comes from trying
 * win-streak, progress and degrading win-streak events in turn and keeping the first one that
 * passes its progress check. The challenge panel pairs the running ten-level challenge's title
 * with the player's token balance from Economy. Collection panels come from running events that
 * expose showable content, with at most one panel per IsBattlePass value. The first two public
 * methods return null when nothing qualifies, and the collection one returns null only when no
 * running event has showable content.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Components;
using Game.DataTables;
using Game.SocialEvents;
using Game.SocialEvents.ConcreteEvents;
using Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent;
using Game.SocialEvents.Rewarding;
using Game.SocialEvents.Scoring;
using UserInterface.MovieClips;

namespace UserInterface.Screens
{
    public class EventPanelCreator
    {
        public EventProgressPanel CreateProgressPanel()
        {
            // The order sets priority: a running WinStreakEvent with progress hides the other two
            // types, and one without progress yields null so the chain falls through to
            // ProgressEvent.
            return CreateEventProgressPanel<WinStreakEvent>()
                   ?? CreateEventProgressPanel<ProgressEvent>()
                   ?? CreateEventProgressPanel<DegradingWinStreakEvent>();
        }

        public TenLevelChallengeProgressPanel CreateChallengePanel()
        {
            return CreateChallengeEventPanel();
        }

        public List<CollectionEventProgressPanel> CreateCollectionPanels()
        {
            return CreateCollectionEventPanels();
        }

        private EventProgressPanel CreateEventProgressPanel<TSocialEvent>() where TSocialEvent : SocialEvent
        {
            var socialEvent = GetRunningSocialEvent<TSocialEvent>();

            // Only the first running event of the type is checked, so a second instance is never
            // tried when the first fails.
            return CanCreateEventProgressPanel(socialEvent) ? CreateEventProgressPanel(socialEvent) : null;
        }

        private TenLevelChallengeProgressPanel CreateChallengeEventPanel()
        {
            var tenLevelChallenge = GetRunningSocialEvent<TenLevelChallengeEvent>();

            return tenLevelChallenge != null ? CreateChallengePanel(tenLevelChallenge) : null;
        }

        private List<CollectionEventProgressPanel> CreateCollectionEventPanels()
        {
            var allCollectionEvents = GetRunningShowableEvents;

            // Count() enumerates the lazy query, and a non-empty input can still give an empty
            // list after filtering.
            return allCollectionEvents != null && allCollectionEvents.Count() > 0
                ? CreateCollectionPanels(allCollectionEvents)
                : null;
        }

        private T GetRunningSocialEvent<T>() where T : SocialEvent
        {
            return Root.GetGlobalComponent<EventActivity>()
                      .GetFirstRunningEventOnCurrentLevel<T>();
        }

        /// <summary>
        /// Re-queries EventActivity on every access, because the LINQ chain is not cached.
        /// </summary>
        private IEnumerable<IShowableEventContent> GetRunningShowableEvents
        {
            get => Root.GetGlobalComponent<EventActivity>()
                       .GetRunningEventsOnCurrentLevel()
                       .OfType<IShowableEventContent>();
        }

        /// <summary>
        /// Win-streak types qualify while they have progress, and a ProgressEvent qualifies until
        /// its maximum is reached. Any other type gets false.
        /// </summary>
        private bool CanCreateEventProgressPanel(SocialEvent socialEvent)
        {
            if (socialEvent == null)
            {
                return false;
            }

            if (socialEvent is WinStreakEvent winStreakEvent)
            {
                return winStreakEvent.Rewarding.HasProgress;
            }

            if (socialEvent is DegradingWinStreakEvent degradingWinStreakEvent)
            {
                return degradingWinStreakEvent.Rewarding.HasProgress;
            }

            if (socialEvent is ProgressEvent progressEvent)
            {
                return !progressEvent.Rewarding.MaxProgressReached();
            }

            return false;
        }

        private EventProgressPanel CreateEventProgressPanel(SocialEvent socialEvent)
        {
            if (socialEvent is WinStreakEvent winStreakEvent)
            {
                return new WinStreakEventProgressPanel(winStreakEvent);
            }

            if (socialEvent is DegradingWinStreakEvent degradingWinStreakEvent)
            {
                return new DegradingWinStreakEventProgressPanel(degradingWinStreakEvent);
            }

            if (socialEvent is ProgressEvent progressEvent)
            {
                return new ProgressEventProgressPanel(progressEvent);
            }

            return null;
        }

        private TenLevelChallengeProgressPanel CreateChallengePanel(TenLevelChallengeEvent challengeEvent)
        {
            Economy economy = Root.GetGlobalComponent<Economy>();
            long tenLevelChallengeTokens = economy.GetBalance(CurrencyType.TenLevelChallengeToken);

            // The long balance is narrowed to int for the panel.
            return new TenLevelChallengeProgressPanel(challengeEvent.Title, (int)tenLevelChallengeTokens);
        }

        private List<CollectionEventProgressPanel> CreateCollectionPanels(IEnumerable<IShowableEventContent> allCollectionEvents)
        {
            var eventActivity = Root.GetGlobalComponent<EventActivity>();

            List<CollectionEventProgressPanel> allPanels = new List<CollectionEventProgressPanel>();

            // Grouping by IsBattlePass leaves at most two groups, and each keeps its first event
            // in source order. The amount filter runs after that choice. For example, with a first
            // non-battle-pass event at 0 collected and a later one at 3, no non-battle-pass panel
            // is made.
            var nonRepetitiveEvents = allCollectionEvents
                .GroupBy(e => e.IsBattlePass)
                .Select(g => g.FirstOrDefault())
                .Where(e => e.CollectedAmountInLevel > 0);

            foreach (var collectionEvent in nonRepetitiveEvents)
            {
                // Events that pass the amount filter can still be hidden by EventActivity's own
                // showability rule.
                if (!eventActivity.IsEventContentShowable(collectionEvent))
                {
                    continue;
                }

                var collectionEventPanel = CreateCollectionPanel(collectionEvent);

                allPanels.Add(collectionEventPanel);
            }

            return allPanels;
        }


        private CollectionEventProgressPanel CreateCollectionPanel(IShowableEventContent collectionEvent)
        {
            return new CollectionEventProgressPanel(
                collectionEvent.ShowableCharacter,
                collectionEvent.EventTitle,
                collectionEvent.CollectibleTag,
                collectionEvent.CollectedAmountInLevel,
                collectionEvent.IsEligibleForMultiplier);
        }
    }
}
