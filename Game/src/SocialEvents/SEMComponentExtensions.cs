/*
 * Extension queries over an SEMComponent's event collections, filtered by concrete event or
 * rewarding type. The single-item getters collect every running match, log an error through
 * AssertMaxOne when more than one matches, and still return the first match or null. The expired
 * and completed lookups scan ValidEvents instead of RunningEvents and return the first hit in that
 * collection's order.
 */
using System.Collections.Generic;
using System.Linq;
using Game.SocialEvents.Rewarding;
using Ixtarex;

namespace Game.SocialEvents
{
    public static class SEMComponentExtensions
    {
        /// <summary>
        /// Expects at most one running event of this type. With two it logs an error and returns
        /// the first; with none it returns null.
        /// </summary>
        public static TSocialEvent RunningEvent<TSocialEvent>(this SEMComponent semComponent) where TSocialEvent : SocialEvent
        {
            IEnumerable<TSocialEvent> events = semComponent.RunningEvents<TSocialEvent>();

            AssertMaxOne(events, $"running {nameof(TSocialEvent)}");

            return events.FirstOrDefault();
        }
        
        public static TSocialEvent FirstExpiredSocialEvent<TSocialEvent>(this SEMComponent semComponent)
            where TSocialEvent : SocialEvent => semComponent.ValidEvents
                                                            .OfType<TSocialEvent>()
                                                            .Where(socialEvent => socialEvent.IsExpired)
                                                            .FirstOrDefault();
        
        /// <summary>
        /// Completion is judged on each event's rewarding, so GetRewarding must give a non-null
        /// rewarding for every valid event of this type.
        /// </summary>
        public static TSocialEvent FirstCompletedSocialEvent<TSocialEvent>(this SEMComponent semComponent)
            where TSocialEvent : SocialEvent => semComponent.ValidEvents
                                                            .OfType<TSocialEvent>()
                                                            .Where(socialEvent => socialEvent.GetRewarding().IsCompleted)
                                                            .FirstOrDefault();
        
        private static IEnumerable<TSocialEvent> RunningEvents<TSocialEvent>(this SEMComponent semComponent) where TSocialEvent : SocialEvent
        {
            return semComponent.RunningEvents.OfType<TSocialEvent>();
        }

        public static TEventRewarding RunningRewarding<TEventRewarding>(this SEMComponent semComponent) where TEventRewarding : EventRewarding
        {
            IEnumerable<TEventRewarding> rewardings = semComponent.RunningRewardings<TEventRewarding>();

            AssertMaxOne(rewardings, $"running {nameof(TEventRewarding)}");

            return rewardings.FirstOrDefault();
        }

        /// <summary>
        /// Maps every running event to its rewarding before filtering by type, so matches can come
        /// from events of any class.
        /// </summary>
        public static IEnumerable<TEventRewarding> RunningRewardings<TEventRewarding>(this SEMComponent semComponent) where TEventRewarding : EventRewarding
        {
            return semComponent.RunningEvents.Select(e => e.GetRewarding()).OfType<TEventRewarding>();
        }
        
        /// <summary>
        /// Only logs and never throws, so callers go on with the first element.
        /// </summary>
        static void AssertMaxOne<T>(IEnumerable<T> events, string name)
        {
            Log.ErrorWhen(events.Count() > 1, "Assumed there's only one " + name + " but actually there were more!");
        }
    }
}
