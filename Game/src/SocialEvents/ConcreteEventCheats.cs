/*
 * Debug-menu cheats that act on the running collection saga map event, which is looked up through
 * the global SEM component on every access, so each cheat does nothing when no such event is
 * running. The score cheat gets its choices from a dictionary built from the event's milestone
 * thresholds, so the menu offers each score from zero up to the highest threshold. The nested
 * battle pass class only resolves its running instance.
 */
using System.Linq;
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.Engine.UI.Diagnostics;
using Game.SocialEvents.Scoring;
using System;
using Game.SocialEvents.Rewarding;
using Game.SocialEvents.ConcreteEvents;

namespace Game.SocialEvents
{
    /// <summary>
    /// Defines cheats for executing specific activities in the game using the Debug menu...
    /// </summary>
    public class ConcreteEventCheats
    {
        public class CollectionSagaMapEventCheats
        {
            static CollectionSagaMapEvent CollectionSagaMapEventInstance => GameApplication.Instance.World.GetGlobalComponent<SEMComponent>().RunningEvent<CollectionSagaMapEvent>();

            [Debug("Events")]
            public static void CollectionSagaMapEventClaimAllUnclaimedRewards()
            {
                CollectionSagaMapEventInstance?.Rewarding.ClaimAllUnclaimedRewards();
            }

            [Debug("Events")]
            public static void CollectionSagaMapEventScore([DebugMethodParam("ScoreCheatValues")] int value)
            {
                // The score is applied through the event's scoring object rather than written to
                // rewarding state.
                CollectionSagaMapEventInstance?.Scoring.SetScore(value, true);
            }

            /// <summary>
            /// Keys are each integer as text and values are the boxed integer. For example, a
            /// highest threshold of 50 gives 51 entries, "0" through "50".
            /// </summary>
            public static Dictionary<string, object> ScoreCheatValues => Enumerable.Range(0, ScoreCheatValuesCount).ToDictionary(k => k.ToString(), e => (object)e);
            public static Dictionary<string, object> ClaimsCountCheatValues => Enumerable.Range(0, ClaimsCountCheatValuesCount).ToDictionary(k => k.ToString(), e => (object)e);

            /// <summary>
            /// With no running event or no milestones the count falls back to 1, so the list still
            /// holds the single entry "0".
            /// </summary>
            static int ScoreCheatValuesCount => HasAnyMilestone() ? CollectionSagaMapEventInstance.Rewarding.Milestone.Max(ms => ms.RequiredTokens) + 1 : 1;
            /// <summary>
            /// Counts one entry per milestone plus zero, so three milestones give the choices 0 to
            /// 3.
            /// </summary>
            static int ClaimsCountCheatValuesCount => HasAnyMilestone() ? CollectionSagaMapEventInstance.Rewarding.Milestone.Count() + 1 : 1;
            static bool HasAnyMilestone() => CollectionSagaMapEventInstance != null && CollectionSagaMapEventInstance.Rewarding.Milestone.Any();
        }
        public class BattlePassProgressEventCheats
        {
            static BattlePassProgressEvent BattlePassProgressEventInstance => GameApplication.Instance.World.GetGlobalComponent<SEMComponent>().RunningEvent<BattlePassProgressEvent>();
        }

    }
}
