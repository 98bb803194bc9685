/*
 * Debug actions in the Tutorial group that edit the saved set of finished tutorial IDs.
 * FinishTutorial clears the set and then marks every booted tutorial finished, except the one
 * whose ID is "BattlePassEventTutorial". The reset actions remove one ID, a fixed group of IDs, or
 * every ID with a given prefix, so those tutorials are no longer recorded as finished and can show
 * again.
 */
using System.Linq;
using Game.Tutorials;
using Ixtarex.Engine.UI.Diagnostics;

namespace UserInterface.Tutorials
{
    public static class TutorialCheats
    {
        [Debug("Tutorial")]
        public static void FinishTutorial()
        {
            // Clearing first means the excluded tutorial, and any saved ID with no booter, end up
            // unfinished.
            Root.Instance.TutorialManager.SaveData.FinishedTutorials.Clear();

            foreach (Booter tutorialBooter in Root.Instance.TutorialManager.TutorialBooters
                .Where(b => b.TutorialID != "BattlePassEventTutorial"))
            {
                Root.Instance.TutorialManager.SetTutorialFinished(tutorialBooter.TutorialID);
            }
        }

        [Debug("Tutorial")]
        public static void ResetPreLevelBoosterTutorials()
        {
            // The three booster tutorial IDs come from their tutorial types rather than being
            // spelled out here.
            ResetTutorial(PreLevelBoosterTutorial.GetIdByTutorialType(SoftTutorialType.BombTuto));
            ResetTutorial(PreLevelBoosterTutorial.GetIdByTutorialType(SoftTutorialType.DiscoBallTuto));
            ResetTutorial(PreLevelBoosterTutorial.GetIdByTutorialType(SoftTutorialType.RocketTuto));
        }

        [Debug("Tutorial")]
        public static void ResetHammerTutorial() => ResetTutorial("HammerTutorial");

        [Debug("Tutorial")]
        public static void ResetCharacterSelectorTutorial() => ResetTutorial("CharacterSelectorTutorial");

        [Debug("Tutorial")]
        public static void ResetCustomizationTutorial() => ResetTutorial("CustomizationTutorial");

        [Debug("Tutorial")]
        public static void ResetPhotoWallTutorial() => ResetTutorial("PhotoWallTutorial");

        [Debug("Tutorial")]
        public static void ResetSkillTypeTutorialTutorial() => ResetTutorial("SkillTypeTutorial");

        /// <summary>
        /// Matches by prefix, so every ID starting with "ObjectTutorial_" is removed, however many
        /// there are.
        /// </summary>
        [Debug("Tutorial")]
        public static void ResetObjectTutorials() => ResetTutorialWhere(x => x.StartsWith("ObjectTutorial_"));

        [Debug("Tutorial")]
        public static void ResetQuestsTutorial() => ResetTutorialWhere(x => x.StartsWith("QuestsTutorial"));

        [Debug("Tutorial")]
        public static void ResetCharacterProgressTutorial() =>
            ResetTutorialWhere(x => x.StartsWith("CharacterProgressTutorial"));

        [Debug("Tutorial")]
        public static void ResetMagneticFieldTutorial() =>
            ResetTutorialWhere(x => x.StartsWith("MagneticFieldTutorial"));

        [Debug("Tutorial")]
        public static void ResetGoldTutorial() => ResetTutorialWhere(x => x.StartsWith("GoldTutorial"));

        private static void ResetTutorial(string tutorialId)
        {
            // Removing an ID that is not in the set does nothing.
            Root.Instance.TutorialManager.SaveData.FinishedTutorials.Remove(tutorialId);
        }
        private static void ResetTutorialWhere(System.Predicate<string> match)
        {
            // Removes every saved ID for which match returns true; if none match, the set is left
            // as it was.
            Root.Instance.TutorialManager.SaveData.FinishedTutorials.RemoveWhere(match);
        }
    }
}
