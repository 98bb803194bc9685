/*
 * Static helpers for tutorial code. They map tutorial booster enum values to their ordinary
 * counterparts, either by name or by a fixed table, and fetch the level's tile collection victory
 * condition from the global GameLogic component.
 */
using System;
using System.Linq;
using Game.Boosters;
using Game.Scripts;
using Game.Scripts.Conditions;
using Ixtarex.Engine;
using Ixtarex.Logs;

namespace Game.Tutorials
{
    public static class TutorialUtils
    {
        public static string GetBoosterId(BoosterType boosterType)
        {
            string boosterIdToCheck = boosterType.ToString();
            // Strips only the trailing word, located with LastIndexOf: BoosterRocketTutorial gives
            // "BoosterRocket", and names without the suffix come back unchanged.
            if (boosterIdToCheck.EndsWith("Tutorial"))
                boosterIdToCheck = boosterIdToCheck.Substring(0, boosterIdToCheck.LastIndexOf("Tutorial"));

            return boosterIdToCheck;
        }

        public static bool IsTutorialBoosterType(BoosterType boosterType)
        {
            return boosterType.ToString().EndsWith("Tutorial");
        }

        public static BoosterType GetOriginalType(BoosterType boosterType)
        {
            // Only these four pairs are mapped; any other value, with or without the suffix, is
            // returned as given.
            switch (boosterType)
            {
                case BoosterType.BoosterRocketTutorial:
                    return BoosterType.BoosterRocket;
                case BoosterType.BoosterBombTutorial:
                    return BoosterType.BoosterBomb;
                case BoosterType.BoosterDiscoBallTutorial:
                    return BoosterType.BoosterDiscoBall;
                case BoosterType.BoosterHammerTutorial:
                    return BoosterType.BoosterHammer;
            }

            return boosterType;
        }

        public static TileCollectionCondition GetTileCollectionCondition()
        {
            var endingConditions = GameApplication.Instance.World.GetGlobalComponent<GameLogic>().VictoryCondition.Conditions;
            var tileCollectionConditions = endingConditions.OfType<TileCollectionCondition>();
            // Single throws when the victory condition holds no TileCollectionCondition or more
            // than one.
            return tileCollectionConditions.Single();
        }
    }
}
