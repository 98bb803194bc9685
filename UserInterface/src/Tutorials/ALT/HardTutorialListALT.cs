/*
 * Lists the tutorials that can be started, each as a Booter that maps a tutorial ID to a function
 * building the tutorial object. Only the GoldTutorial entry has a Condition.
 */
using Game.Tutorials;
using System.Collections.Generic;
using UserInterface.Tutorials.ALT;

namespace UserInterface.Tutorials.ALT
{
    static class HardTutorialListALT
    {
        /// <summary>
        /// Builds a new list on each call. Every Constructor ignores its booter argument, and the
        /// narrative intro and gold tutorials are built with the default test version.
        /// </summary>
        internal static IEnumerable<Booter> Booters()
        {
            return new List<Booter>
            {
            new Booter
            {
                // Each ID is paired with a class whose name may differ, such as FirstTimeTutorial
                // built as GamePlayTutorialALT.
                TutorialID = "FirstTimeTutorial",
                Constructor = booter => new GamePlayTutorialALT()
            },
            new Booter
            {
                TutorialID = "PowerupTutorial",
                Constructor = booter => new PowerupTutorialALT()
            },
                        new Booter
                        {
                            TutorialID = "NarrativeIntroTutorial",
                            Constructor = booter => new NarrativeIntroTutorial(TutorialABTestVersion.Default)
                        },
                        new Booter
                        {
                            TutorialID = "FirstCharacterUnlockTutorial",
                            Constructor = booter => new FirstCharacterUnlockTutorial()
                        },
                        new Booter
                        {
                            TutorialID = "NarrativeActionPointTutorial",
                            Constructor = booter => new NarrativeActionPointTutorial()
                        },
                        new Booter
                        {
                            TutorialID = "CharacterSkillTutorial",
                            Constructor = booter => new CharacterSkillTutorialALT()
                        },
                        new Booter
                        {
                            TutorialID = "GoldTutorial",
                            Condition = new GoldTutorial.Condition(),
                            Constructor = booter => new GoldTutorial(TutorialABTestVersion.Default)
                        }
        };
        }

    }
}
