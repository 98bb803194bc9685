/*
 * Decides whether a booster is still locked by turning a tutorial level name into a level order
 * and comparing it with the player's current progress level.
 */
using System;
using Game.DataTables;
using Game.Levels;
using Ixtarex.Engine;

namespace Game.Boosters
{
    public static class BoosterLocker
    {
        /// <summary>
        /// Looks the tutorial name up in TutorialsDataTable to get a level id, then maps that id to
        /// its order in LevelDataTable; a null result means there is no unlock level.
        /// </summary>
        internal static int? GetUnlockLevel(string levelName)
        {
            var tutorialLevelDataTable = GameApplication.Instance.World.GetGlobalComponent<TutorialsDataTable>();
            var levelId = tutorialLevelDataTable.IdToLevel(levelName);
            var levelDataTable = GameApplication.Instance.World.GetGlobalComponent<LevelDataTable>();
            var unlockLevel = levelDataTable.IdToLevelOrder(levelId);
            return unlockLevel;
        }

        internal static bool IsBoosterLocked(int? unlockLevel)
        {
            // A booster with no unlock level is never locked.
            if (!unlockLevel.HasValue)
            {
                return false;
            }

            var levelManager = GameApplication.Instance.World.GetGlobalComponent<LevelManager>();
            var currentLevel = levelManager.CurrentLevel;
            // In a daily challenge the challenge level's own number counts as progress; otherwise
            // it is the next level to play, e.g. 12 levels completed gives 13.
            var currentTrueLevel = (currentLevel != null && currentLevel.Type == LevelType.LevelTypeDailyChallenge) ? currentLevel.Number : levelManager.LevelsCompleted + 1;
            // Locked only when the unlock level is strictly greater, so an unlock level of 13 is
            // already open while level 13 is being played.
            return unlockLevel > currentTrueLevel;
        }
    }
}
