/*
 * Builds the tutorial set for test group A. Each Booter pairs a tutorial ID with a factory lambda
 * that ignores its argument and creates the tutorial, passing version A where the constructor
 * takes one. Every call to Booters returns a new list of seven entries with a new Condition
 * object. GoldTutorial is the only entry with a Condition.
 */
using System.Collections.Generic;

using Game.Tutorials;


namespace UserInterface.Tutorials
{
    internal static class HardTutorialListA
    {
        const TutorialABTestVersion kABTestVersion = TutorialABTestVersion.A;

        internal static IEnumerable<Booter> Booters() =>
            new List<Booter>
            {
                new Booter
                {
                    // The ID FirstTimeTutorial is paired with the GamePlayTutorial class, so here
                    // the ID and the class name differ.
                    TutorialID = "FirstTimeTutorial",
                    Constructor = booter => new GamePlayTutorial(TutorialABTestVersion.A),
                },
                new Booter
                {
                    TutorialID = "PowerupTutorial",
                    Constructor = booter => new PowerupTutorial(TutorialABTestVersion.A)
                },
                new Booter
                {
                    TutorialID = "NarrativeIntroTutorial",
                    Constructor = booter => new NarrativeIntroTutorial(TutorialABTestVersion.A)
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
                    Constructor = booter => new CharacterSkillTutorial(TutorialABTestVersion.A)
                },
                new Booter
                {
                    TutorialID = "GoldTutorial",
                    Condition = new GoldTutorial.Condition(),
                    Constructor = booter => new GoldTutorial(TutorialABTestVersion.A)
                }
            };
    }


}
